// The game's own button hint (missing from the sources): the base of MoneyBoxHint, written from it and its siblings.
using System;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Hint
{
	/// <summary>
	/// A one-time hint pointing at a button: its text pops up beside the button and the hint
	/// finishes when the button is clicked. A hint without text has nothing to say and refuses to
	/// activate, so a subclass may set the text later and ask again through Start.
	/// </summary>
	public class ButtonHint : HintBase
	{
		[SerializeField]
		protected EventButton button;

		private int popupId = -1;

		protected override void Start()
		{
			if (button != null)
			{
				target = button.transform;
				button.Clicked -= OnButtonClicked;
				button.Clicked += OnButtonClicked;
			}
			base.Start();
		}

		protected override void OnDestroy()
		{
			if (button != null)
			{
				button.Clicked -= OnButtonClicked;
			}
			base.OnDestroy();
		}

		protected override bool Activate(Action onFinish)
		{
			if (string.IsNullOrEmpty(text) || !base.Activate(onFinish))
			{
				return false;
			}
			popupId = MonoBehaviourSingletone<HintPopupView>.Instance.Show(text, target);
			return true;
		}

		protected override bool Deactivate()
		{
			if (!base.Deactivate())
			{
				return false;
			}
			if (popupId != -1)
			{
				MonoBehaviourSingletone<HintPopupView>.Instance.HideFor(popupId);
				popupId = -1;
			}
			return true;
		}

		private void OnButtonClicked()
		{
			if (isActivated)
			{
				Finish();
			}
		}
	}
}
