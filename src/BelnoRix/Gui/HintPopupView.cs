/*
 * Pins one hint popup to a target Transform and shows its text in one of four corner containers,
 * chosen by where the target sits on screen. Show activates the object, sets the text and target,
 * and returns a new id from a static counter. UpdateFor and HideFor act only when given the
 * current id, and Hide raises Hidden with that id. While the text is empty, the loading indicators
 * are shown instead of text. Update keeps following the target while isVisible is set.
 */
using System;
using System.Collections;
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
	public class HintPopupView : MonoBehaviourSingletone<HintPopupView>
	{
		[Serializable]
		class ContentLabelsPair
		{
			[SerializeField]
			public GameObject Container;
			[SerializeField]
			public UILabel[] Labels;
		}

		/// <summary>
		/// Holds the last text shown; ShowText compares it with the new text to decide whether to
		/// play the show tween.
		/// </summary>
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
		/// Static, so ids keep counting across Show calls. It starts at -1, so the first Show
		/// returns 0, the next returns 1, and so on.
		/// </summary>
		static int showId = -1;
		bool isVisible;
		const float TimeToHideOnTouch = 1f;
		/// <summary>
		/// While set, RepositionToTarget returns early, which leaves the containers as they are.
		/// </summary>
		bool isFaded;

		private void Awake()
		{
			InitSingletone(this);
			myTransform = transform;

			this.Check("loadingIndicators", loadingIndicators.Any() && loadingIndicators.All(i => i != null), LogType.Error);

			this.Check("topLeftContainer", topLeftContainer != null, LogType.Error);
			this.Check("topRightContainer", topRightContainer != null, LogType.Error);
			this.Check("bottomLeftContainer", bottomLeftContainer != null, LogType.Error);
			this.Check("bottomRightContainer", bottomRightContainer != null, LogType.Error);
			this.Check("showTweener", showTweener != null, LogType.Error);

			// Falls back to the camera that renders this object's layer.
			if (uiCamera == null)
			{
				uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			}

			if (this.Check("uiCamera", uiCamera != null, LogType.Error))
			{
				uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			}
		}

		public bool UpdateFor(int id, string text, Transform target)
		{
			// Only the current, visible hint is updated; a stale id returns false so the caller
			// can call Show instead.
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
			// When a hint was already visible, Hidden is raised with the id being replaced.
			var showId1 = this.isVisible;
			this.isVisible = true;
			if (showId1 && showId != -1)
			{
				EventSender.SendEvent(Hidden, showId);
			}
			// Incremented after Hidden fires, so listeners get the old id and the caller gets the
			// new one.
			showId++;

			return showId;
		}

		void ShowText(string txt)
		{
			// The tween plays only when the text goes from empty to non-empty, such as from the
			// loading state to the first message, not on every text change.
			if (showTweener != null && string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(txt))
			{
				showTweener.ResetToBeginning();
				showTweener.PlayForward();
			}

			text = EventSender.NormalizeMessage(txt, maxTextLength);
			UpdateText();
		}

		void UpdateText()
		{
			foreach (var label in topLeftContainer.Labels)
			{
				// Labels in inactive containers are cleared, so only the shown corner holds text.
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
				// The loading indicators are active exactly while the text is empty.
				GameObjectHelper.SetActive(loadingIndicator, string.IsNullOrEmpty(text));
			}
		}

		private void Update()
		{
			if (isVisible)
			{
				RepositionToTarget(target, false);
			}
		}

		void InputCheck()
		{
			if (isVisible)
			{
				// Any key, touch or scroll restarts the hide coroutine, so continued input extends
				// the hidden period.
				if (Input.anyKey || Input.touchCount > 0 || Input.GetAxis("Mouse ScrollWheel") != 0)
				{
					StopAllCoroutines();
					StartCoroutine(HideOnInput());
				}
			}
		}

		IEnumerator HideOnInput2()
		{
			isFaded = true;

			GameObjectHelper.SetActive(topLeftContainer.Container, false);
			GameObjectHelper.SetActive(topRightContainer.Container, false);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, false);
			GameObjectHelper.SetActive(bottomRightContainer.Container, false);

			// Polls once per fixed update until input stops, then waits TimeToHideOnTouch seconds
			// before restoring the position and text.
			while (Input.anyKey || Input.touchCount > 0 || Input.GetAxis("Mouse ScrollWheel") != 0)
			{
				yield return new WaitForFixedUpdate();
			}
			yield return new WaitForSeconds(TimeToHideOnTouch);

			isFaded = false;
			if (isVisible)
			{
				RepositionToTarget(target, true);
				ShowText(text);
			}
		}

		IEnumerator HideOnInput()
		{
			HideTemporary();

			// Waits for input to stop and one more second, then sets isVisible so Update resumes
			// calling RepositionToTarget.
			while (Input.anyKey || Input.touchCount > 0 || Input.GetAxis("Mouse ScrollWheel") != 0)
			{
				yield return new WaitForFixedUpdate();
			}
			yield return new WaitForSeconds(TimeToHideOnTouch);

			isVisible = true;
		}

		void RepositionToTarget(Transform target, bool forced)
		{
			if (isFaded)
			{
				return;
			}

			if (target != null)
			{
				// Moves only x and y and keeps the popup's own depth. Calls that are not forced
				// skip the move when the position already matches.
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
			// Viewport y is 0 at the bottom, so a target at (0.2, 0.3) makes isTop and isLeft true
			// and activates topRightContainer.
			var isTop = pos2.y <= .5f;
			var isLeft = pos2.x <= .5f;

			GameObjectHelper.SetActive(topLeftContainer.Container, isTop && !isLeft);
			GameObjectHelper.SetActive(topRightContainer.Container, isTop && isLeft);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, !isTop && !isLeft);
			GameObjectHelper.SetActive(bottomRightContainer.Container, !isTop && isLeft);

			UpdateText();
		}

		void HideTemporary()
		{
			if (!isVisible)
			{
				return;
			}

			GameObjectHelper.SetActive(topLeftContainer.Container, false);
			GameObjectHelper.SetActive(topRightContainer.Container, false);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, false);
			GameObjectHelper.SetActive(bottomRightContainer.Container, false);

			// Clearing the text also turns the loading indicators on.
			ShowText(string.Empty);
			isVisible = false;
			target = null;
		}

		public void Hide()
		{
			if (!isVisible)
			{
				return;
			}

			// Deactivates the object, clears the containers and text, then raises Hidden with the
			// current id once any Show has assigned one.
			gameObject.SetActive(false);

			GameObjectHelper.SetActive(topLeftContainer.Container, false);
			GameObjectHelper.SetActive(topRightContainer.Container, false);
			GameObjectHelper.SetActive(bottomLeftContainer.Container, false);
			GameObjectHelper.SetActive(bottomRightContainer.Container, false);

			ShowText(string.Empty);
			isVisible = false;
			target = null;

			if (showId != -1)
			{
				EventSender.SendEvent(Hidden, showId);
			}
		}

		public void HideFor(int id)
		{
			// Ignored when a newer hint has replaced the given id.
			if (gameObject.activeSelf && showId == id)
			{
				Hide();
			}
		}
	}
}
