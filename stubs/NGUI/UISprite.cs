// Stand-in for NGUI's UIBasicSprite, UISprite and UITexture (keep sprite, texture and fill values; nothing drawn).
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	public Type type;
	public Flip flip;
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;

	/// <summary>Sizes the widget to its sprite's size in the atlas.</summary>
	public void MakePixelPerfect()
	{
		UISpriteData sd = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sd != null)
		{
			width = sd.width;
			height = sd.height;
		}
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	public Texture mainTexture
	{
		get { return mTexture != null ? mTexture : mMat != null ? mMat.mainTexture : null; }
		set { mTexture = value; }
	}

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}
}
