// Stand-in for NGUI's UIWidget (size, colour, depth; centre pivot; nothing drawn).
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	/// <summary>
	/// Stores any value, including zero or negative, and moves no anchors. NGUI's UIWidget raises a
	/// width below its minimum width to that minimum.
	/// </summary>
	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	public override Vector3[] localCorners
	{
		get
		{
			float x = mWidth * 0.5f, y = mHeight * 0.5f;
			return new[] { new Vector3(-x, -y), new Vector3(-x, y), new Vector3(x, y), new Vector3(x, -y) };
		}
	}

	/// <summary>Stretches the widget between its anchored sides (both sides of an axis anchored).</summary>
	public override void UpdateAnchors()
	{
		if (leftAnchor.target != null && rightAnchor.target != null)
		{
			float l = AnchorSide(leftAnchor, true), r = AnchorSide(rightAnchor, true);
			mWidth = Mathf.RoundToInt(r - l);
			Vector3 p = transform.localPosition;
			p.x = (l + r) * 0.5f;
			transform.localPosition = p;
		}
		if (bottomAnchor.target != null && topAnchor.target != null)
		{
			float b = AnchorSide(bottomAnchor, false), t = AnchorSide(topAnchor, false);
			mHeight = Mathf.RoundToInt(t - b);
			Vector3 p = transform.localPosition;
			p.y = (b + t) * 0.5f;
			transform.localPosition = p;
		}
	}
}
