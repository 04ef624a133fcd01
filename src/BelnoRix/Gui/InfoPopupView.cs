/*
 * Pins one info popup to a target Transform and shows its text in the corner container chosen by
 * the target's viewport position, following the target each frame while visible. Show returns a
 * new id from a static counter and raises Hidden for any popup it replaces; UpdateFor and HideFor
 * act only for the current id. Empty text shows the loading indicators instead. Unlike
 * HintPopupView, text changes play no tween and there is no temporary hiding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	[ExecuteInEditMode]
	public class InfoPopupView : MonoBehaviourSingletone<InfoPopupView>
	{
		[Serializable]
		class ContentLabelsPair
		{
			[SerializeField]
			public GameObject Container;
			[SerializeField]
			public UILabel[] Labels;
		}

		[SerializeField]
		string text = string.Empty;
		[SerializeField]
		int maxTextLength = 3900;

		[SerializeField]
		ContentLabelsPair topLeftContainer;
		[SerializeField]
		ContentLabelsPair topRightContainer;
		[SerializeField]
		ContentLabelsPair bottomLeftContainer;
		[SerializeField]
		ContentLabelsPair bottomRightContainer;

		[SerializeField]
		List<GameObject> loadingIndicators = new List<GameObject>();
		[SerializeField]
		Camera uiCamera;
		[SerializeField]
		UITweener showTweener;
		public Action<int> Hidden;

		Transform myTransform;
		Transform target;
		/// <summary>
		/// Static counter that starts at -1, so the first Show returns 0.
		/// </summary>
		static int showId = -1;
		bool isVisible;

		private void Awake()
		{
			InitSingletone(this);
			myTransform = transform;

			this.Check("loadingIndicators", loadingIndicators.Any() && loadingIndicators.All(i => i != null), LogType.Error);

			this.Check("topLeftContainer", topLeftContainer != null, LogType.Error);
			this.Check("topRightContainer", topRightContainer != null, LogType.Error);
			this.Check("bottomLeftContainer", bottomLeftContainer != null, LogType.Error);
			this.Check("bottomRightContainer", bottomRightContainer != null, LogType.Error);

			// When no camera is assigned, the error is logged and the camera rendering this
			// object's layer is used.
			if (!this.Check("uiCamera", uiCamera != null, LogType.Error))
			{
				uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			}
		}
		
		public bool UpdateFor(int id, string text, Transform target)
		{
			// A stale id or a hidden popup returns false and changes nothing.
			if (gameObject.activeSelf && showId == id && isVisible)
			{
				ShowText(text);
				this.target = target;
				RepositionToTarget(target, true);
				
				return true;
			}
			return false;
		}

		public int Show(string text, Transform target)
		{
			gameObject.SetActive(true);
			ShowText(text);
			this.target = target;
			RepositionToTarget(target, true);
			// Replacing a visible popup raises Hidden with the replaced id.
			var showId1 = isVisible;
			isVisible = true;
			if (showId1 && showId != -1)
			{
				EventSender.SendEvent(Hidden, showId);
			}
			showId++;

			return showId;
		}

		void ShowText(string txt)
		{
			// The normalized text is kept so later orientation changes can refill the labels.
			text = EventSender.NormalizeMessage(txt, maxTextLength);
			UpdateText();
		}

		void UpdateText()
		{
			foreach (var label in topLeftContainer.Labels)
			{
				label.SetLabel(topLeftContainer.Container != null && topLeftContainer.Container.activeSelf ? text : string.Empty);
			}
			foreach (var label in topRightContainer.Labels)
			{
				label.SetLabel(topRightContainer.Container != null && topRightContainer.Container.activeSelf ? text : string.Empty);
			}
			foreach (var label in bottomLeftContainer.Labels)
			{
				label.SetLabel(bottomLeftContainer.Container != null && bottomLeftContainer.Container.activeSelf ? text : string.Empty);
			}
			foreach (var label in bottomRightContainer.Labels)
			{
				label.SetLabel(bottomRightContainer.Container != null && bottomRightContainer.Container.activeSelf ? text : string.Empty);
			}

			foreach (var loadingIndicator in loadingIndicators)
			{
				// The indicators show only while the text is empty; for example, Show with an
				// empty string displays the loading state.
				GameObjectHelper.SetActive(loadingIndicator, string.IsNullOrEmpty(text));
			}
		}

		void Update()
		{
			if (isVisible)
			{
				RepositionToTarget(target, false);
			}
		}

		void RepositionToTarget(Transform target, bool forced)
		{
			if (target != null)
			{
				// Calls from Update move the popup only when its x or y differs from the target's;
				// z never changes.
				if (forced || !myTransform.position.x.Equals(target.position.x) || !myTransform.position.y.Equals(target.position.y))
				{
					myTransform.position = new Vector3(target.position.x, target.position.y, myTransform.position.z);
					UpdateOrientation();
				}
			}
		}

		void UpdateOrientation()
		{
			var pos2 = uiCamera.WorldToViewportPoint(myTransform.position);
			// A target at viewport (0.8, 0.7) makes isTop and isLeft false, so bottomLeftContainer
			// is activated.
			var isTop = pos2.y <= .5f;
			var isLeft = pos2.x <= .5f;

			GameObjectHelper.SetActive(topLeftContainer.Container, isTop && !isLeft);
			GameObjectHelper.SetActive(topRightContainer.Container, isTop && isLeft);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, !isTop && !isLeft);
			GameObjectHelper.SetActive(bottomRightContainer.Container, !isTop && isLeft);

			UpdateText();
		}

		public void Hide()
		{
			if (!isVisible)
			{
				return;
			}

			gameObject.SetActive(false);

			GameObjectHelper.SetActive(topLeftContainer.Container, false);
			GameObjectHelper.SetActive(topRightContainer.Container, false);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, false);
			GameObjectHelper.SetActive(bottomRightContainer.Container, false);

			// Clearing the text empties every label and turns the loading indicators on.
			ShowText(string.Empty);
			isVisible = false;
			target = null;

			// No Hidden event fires until some Show has assigned an id.
			if (showId != -1)
			{
				EventSender.SendEvent(Hidden, showId);
			}
		}

		public void HideFor(int id)
		{
			// Does nothing when the id belongs to a replaced popup.
			if (gameObject.activeSelf && showId == id)
			{
				Hide();
			}
		}
	}
}
