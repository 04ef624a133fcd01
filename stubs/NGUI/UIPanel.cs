// Stand-in for NGUI's UIPanel and UIRoot (view size, clip region, depth, alpha; nothing drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>This project's NGUI: raised when the clip offset moves (scrolling).</summary>
	public event OnClippingMoved ClipMoved;

	public Clipping clipping;
	public Vector4 baseClipRegion;
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Vector2 mClipOffset;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset != value)
			{
				mClipOffset = value;
				if (ClipMoved != null)
				{
					ClipMoved(this);
				}
			}
		}
	}

	/// <summary>The first layout places the clip region, as the panel's anchoring does on screen.</summary>
	protected void Start()
	{
		ClipMoved?.Invoke(this);
	}

	public float width
	{
		get { return GetViewSize().x; }
	}

	public float height
	{
		get { return GetViewSize().y; }
	}

	/// <summary>The clip region's size if clipped, else the screen in the root's virtual pixels.</summary>
	public Vector2 GetViewSize()
	{
		if (clipping != Clipping.None)
		{
			return new Vector2(baseClipRegion.z, baseClipRegion.w);
		}
		UIRoot root = GetComponentInParent<UIRoot>();
		float adjust = root != null && Screen.height > 0 ? root.activeHeight / (float)Screen.height : 1f;
		return new Vector2(Screen.width * adjust, Screen.height * adjust);
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 size = GetViewSize() * 0.5f;
			float cx = mClipOffset.x, cy = mClipOffset.y;
			if (clipping != Clipping.None)
			{
				cx += baseClipRegion.x;
				cy += baseClipRegion.y;
			}
			return new[] { new Vector3(cx - size.x, cy - size.y), new Vector3(cx - size.x, cy + size.y), new Vector3(cx + size.x, cy + size.y), new Vector3(cx + size.x, cy - size.y) };
		}
	}
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 720;

	/// <summary>The root's virtual screen height (fixed-size scaling).</summary>
	public int activeHeight
	{
		get { return manualHeight; }
	}

	protected void OnEnable()
	{
		list.Add(this);
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}
}
