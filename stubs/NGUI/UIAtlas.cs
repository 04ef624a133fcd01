// Stand-in for NGUI's UIAtlas and UISpriteData (a sprite list over one material; nothing drawn).
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x;
	public int y;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	public Texture texture
	{
		get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; }
	}

	public UISpriteData GetSprite(string name)
	{
		return string.IsNullOrEmpty(name) ? null : spriteList.Find(s => s.name == name);
	}
}
