// Stand-in for NGUI's UIRect (anchored rectangle base of widgets and panels, headless).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint()
		{
		}

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public abstract float alpha { get; set; }

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] localCorners { get; }

	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i)
			{
				c[i] = transform.TransformPoint(c[i]);
			}
			return c;
		}
	}

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	public void Update()
	{
		if (isAnchored)
		{
			UpdateAnchors();
		}
	}

	public virtual void UpdateAnchors()
	{
	}

	/// <summary>The anchor's side of its target, in this rect's parent space, plus the absolute offset.</summary>
	protected float AnchorSide(AnchorPoint a, bool horizontal)
	{
		UIRect rect = a.target.GetComponent<UIRect>();
		Vector3 local = Vector3.zero;
		if (rect != null)
		{
			Vector3[] c = rect.localCorners;
			local = Vector3.Lerp(c[0], c[2], a.relative);
		}
		Vector3 p = a.target.TransformPoint(local);
		if (transform.parent != null)
		{
			p = transform.parent.InverseTransformPoint(p);
		}
		return (horizontal ? p.x : p.y) + a.absolute;
	}
}
