// Stand-in for NGUI's UILabel (keeps its text and style; no font is printed).
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	public int fontSize = 16;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>No shrinking is done headless, so the printed size is the set size.</summary>
	public int finalFontSize
	{
		get { return fontSize; }
	}

	/// <summary>Nothing is printed; the printed area is the label's own size.</summary>
	public Vector2 printedSize
	{
		get { return localSize; }
	}
}
