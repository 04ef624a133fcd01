// Stand-in for NGUI's UIPanel and UIRoot (view size, depth, alpha; nothing drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>This project's NGUI: raised when the clip region is placed; headless nothing scrolls, so only at Start.</summary>
	public event OnClippingMoved ClipMoved;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;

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

	/// <summary>The first layout places the clip region, as the panel's anchoring does on screen.</summary>
	protected void Start()
	{
		ClipMoved?.Invoke(this);
	}

	public float width
	{
		get { return GetViewSize().x; }
	}

	/// <summary>The screen in the root's virtual pixels (nothing is clipped headless).</summary>
	public Vector2 GetViewSize()
	{
		UIRoot root = GetComponentInParent<UIRoot>();
		float adjust = root != null && Screen.height > 0 ? root.activeHeight / (float)Screen.height : 1f;
		return new Vector2(Screen.width * adjust, Screen.height * adjust);
	}

	public override Vector3[] localCorners
	{
		get
		{
			Vector2 size = GetViewSize() * 0.5f;
			return new[] { new Vector3(-size.x, -size.y), new Vector3(-size.x, size.y), new Vector3(size.x, size.y), new Vector3(size.x, -size.y) };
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
