// Stand-in for NGUI's UIScrollView, UIProgressBar, UISlider and UIScrollBar (values kept; no dragging).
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
			}
		}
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

public class UIScrollBar : UISlider
{
}
