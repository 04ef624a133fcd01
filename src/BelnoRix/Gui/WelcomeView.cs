/*
 * Welcome window that hides its loading indicator and turns on the showOnLoaded objects when
 * shown. Close raises Closed and then, through Hide, Hidden. Both fire only while isShown is set,
 * and Hide on its own raises only Hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
	public class WelcomeView : MonoBehaviour, IGuiWindow
	{
		public event Action Closed;
		public event Action Hidden;

		[SerializeField] private GameObject loadingIndicator;
		[SerializeField] private List<GameObject> showOnLoaded = new List<GameObject>();
		private bool isShown;

		private void Awake()
		{
			this.Check("loadingIndicator", loadingIndicator != null, LogType.Warning);
		}

		public void Show()
		{
			GameObjectHelper.SetActive(loadingIndicator, false);
			foreach (var go in showOnLoaded)
				GameObjectHelper.SetActive(go, true);
			gameObject.SetActive(true);
			isShown = true;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			if (isShown)
			{
				EventSender.SendEvent(Hidden);
			}
			// The flag is cleared after the check, so a second Hide sends nothing.
			isShown = false;
		}

		public void Close()
		{
			if (isShown)
			{
				EventSender.SendEvent(Closed);
			}
			Hide();
		}

	}
}
