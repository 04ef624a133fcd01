// Stand-in for NGUI's UIButton, UIToggle and UIInput (click, toggle and text state; nothing drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Color defaultColor = Color.white;
	/// <summary>
	/// The sprite names are only kept here; NGUI's UIButton swaps its target sprite to them as its
	/// state changes.
	/// </summary>
	public string normalSprite;
	public string pressedSprite;
	public string disabledSprite;
	[SerializeField] bool mIsEnabled = true;

	/// <summary>In NGUI this switches the button's collider; UICamera.Click skips a disabled button.</summary>
	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set { mIsEnabled = value; }
	}

	protected void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

public class UIToggle : MonoBehaviour
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mIsActive;

	/// <summary>In a group, an active toggle is turned off only by another turning on.</summary>
	public bool value
	{
		get { return mIsActive; }
		set
		{
			// No optionCanBeNone flag exists here, so a grouped toggle can never switch itself
			// off, unlike NGUI, where that flag allows it.
			if (group == 0 || value)
			{
				Set(value);
			}
		}
	}

	protected void OnEnable()
	{
		list.Add(this);
	}

	protected void OnDisable()
	{
		list.Remove(this);
	}

	protected void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}

	public void Set(bool state)
	{
		if (mIsActive == state)
		{
			return;
		}
		if (group != 0 && state)
		{
			foreach (UIToggle t in list.ToArray())
			{
				if (t != this && t.group == group)
				{
					t.Set(false);
				}
			}
		}
		mIsActive = state;
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			value = value ?? "";
			if (mValue != value)
			{
				mValue = value;
				UIInput before = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = before;
			}
		}
	}
}
