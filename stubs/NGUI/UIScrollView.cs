// Stand-in for NGUI's UIScrollView, UIProgressBar, UISlider and UIScrollBar (values kept; a scroll bar takes presses and drags).
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public UIProgressBar verticalScrollBar;
	UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	/// <summary>True when the content is taller than the panel's view.</summary>
	public bool shouldMoveVertically
	{
		get { return panel != null && NGUIMath.CalculateRelativeWidgetBounds(transform).size.y > panel.GetViewSize().y; }
	}

	/// <summary>Nothing is dragged headless, so the content is always at its start.</summary>
	public void ResetPosition()
	{
	}

	public void UpdatePosition()
	{
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;
	[SerializeField] float mAlpha = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue != value)
			{
				mValue = value;
				UIProgressBar before = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = before;
				ForceUpdate();
			}
		}
	}

	/// <summary>Brings the bar's widgets in line with its value.</summary>
	public virtual void ForceUpdate()
	{
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; }
	}
}

public class UISlider : UIProgressBar
{
}

/// <summary>
/// A press on the background sets the value from the press's point along the bar (horizontal, left to right); a drag
/// of the foreground (the thumb, barSize of the bar's length, placed by the value) moves it by the drag.
/// </summary>
public class UIScrollBar : UISlider
{
	[SerializeField] UIWidget mBG;
	[SerializeField] UIWidget mFG;
	[SerializeField] float mSize = 1f;
	float mOffset;

	public UIWidget backgroundWidget
	{
		get { return mBG; }
		set { mBG = value; }
	}

	public UIWidget foregroundWidget
	{
		get { return mFG; }
		set { mFG = value; }
	}

	public float barSize
	{
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}

	protected void Start()
	{
		if (mBG != null)
		{
			UIEventListener background = UIEventListener.Get(mBG.gameObject);
			background.onPress += (go, isPressed) => value = LocalToValue(UICamera.lastWorldPosition);
			background.onDrag += (go, delta) => value = LocalToValue(UICamera.lastWorldPosition);
		}
		if (mFG != null)
		{
			UIEventListener foreground = UIEventListener.Get(mFG.gameObject);
			foreground.onPress += (go, isPressed) => mOffset = isPressed ? value - LocalToValue(UICamera.lastWorldPosition) : mOffset;
			foreground.onDrag += (go, delta) => value = mOffset + LocalToValue(UICamera.lastWorldPosition);
		}
		ForceUpdate();
	}

	// The thumb's centre travels between the background's sides, half a thumb in from each (in the bar's own space).
	bool Travel(out float from, out float to)
	{
		from = to = 0f;
		if (mBG == null)
		{
			return false;
		}
		Vector3[] corners = mBG.worldCorners;
		float left = transform.InverseTransformPoint(corners[0]).x, right = transform.InverseTransformPoint(corners[2]).x;
		float half = (right - left) * mSize * 0.5f;
		from = left + half;
		to = right - half;
		return to > from;
	}

	float LocalToValue(Vector3 world)
	{
		float from, to;
		return Travel(out from, out to) ? (transform.InverseTransformPoint(world).x - from) / (to - from) : value;
	}

	public override void ForceUpdate()
	{
		float from, to;
		if (mFG != null && Travel(out from, out to))
		{
			Vector3 p = transform.InverseTransformPoint(mFG.transform.position);
			p.x = Mathf.Lerp(from, to, value);
			mFG.transform.position = transform.TransformPoint(p);
		}
	}
}
