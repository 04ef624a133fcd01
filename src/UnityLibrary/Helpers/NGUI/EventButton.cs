using System;
using UnityEngine;
using UnityLibrary.Additions;

namespace UnityLibrary.Helpers.NGUI
{
	/// <summary>
	/// Button events for game code: NGUI's click message ("OnClick") raises Clicked and
	/// BtnClicked while the button is enabled. IsEnabled also switches the UIButton beside it.
	/// </summary>
	public class EventButton : MonoBehaviour
	{
		private bool isEnabled = true;
		private UIButton button;

		public event Action Clicked;
		public event Action<EventButton> BtnClicked;

		public UIButton Button
		{
			get
			{
				if (button == null)
				{
					button = GetComponent<UIButton>();
				}
				return button;
			}
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				isEnabled = value;
				if (Button != null)
				{
					Button.isEnabled = value;
				}
			}
		}

		public void SetActive(bool active)
		{
			gameObject.SetActive(active);
		}

		private void OnClick()
		{
			if (isEnabled)
			{
				Clicked.SendEvent();
				BtnClicked.SendEvent(this);
			}
		}
	}
}
