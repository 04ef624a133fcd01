/*
 * Base component for tutorial hints coordinated by the static HintController. Start subscribes to
 * controller events and calls TryToShow, which checks the object's activity, the tutorial setting
 * and lobby or bingo conditions. If those pass, SendRequestToShow asks the controller, unless the
 * uid is already recorded as shown. The controller calls Activate with a completion callback;
 * Activate marks the hint active, raises the overlay panel when asked and starts UpdateView.
 * Finish records the uid, invokes the callback and deactivates, while a refused or interrupted
 * request sets shouldBeActivatedOnEnable so OnEnable retries.
 */
using System;
using System.Collections;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Hint
{
	[Serializable]
	public class HintBase : View, IHint
	{
		protected Action onFinish;

		[SerializeField]
		private int priority;

		[SerializeField]
		protected string uid;
		[SerializeField]
		protected string text;
		[SerializeField]
		protected bool isMandatory;
		[SerializeField]
		protected bool onlyInBingo;
		[SerializeField]
		protected bool onlyInLobby;
		[SerializeField]
		protected bool shouldBeOnTop;
		[SerializeField]
		protected bool shouldBeFinishedOnDeactivation;
		[SerializeField]
		protected UIPanel overlayPanel;
		[SerializeField]
		protected bool restrickmentOnNext;
		[SerializeField]
		HintGame hintGameType = HintGame.ANY;
		[SerializeField]
		bool canIgnoreHiders;
		protected Transform target;
		/// <summary>
		/// Set when a request is refused or the hint is disabled without finishing; OnEnable then
		/// calls TryToShow again, and only Finish clears it.
		/// </summary>
		protected bool shouldBeActivatedOnEnable;
		private bool wasActivated;
		protected bool wasShown;
		/// <summary>
		/// Makes OnEnable run ResetHint at most once per instance while the controller's
		/// ShouldBeReseted is set.
		/// </summary>
		private bool wasReseted;
		protected bool isActivated;
		protected bool hintIsHidden;
		int infoPopupShowId = -1;
		private int defaultDepth;
		private IHint _hintImplementation;
		protected bool isInactive;
		protected bool canBeReplaced;

		#region UI messages

		const float DelayBeforeHintShown = 1f;
		const int DepthOfOverlyingPanel = 185;

		#endregion

		#region IHint implementation

		bool IHint.Activate(Action onFinish)
		{
			return Activate(onFinish);
		}

		public int Priority
		{
			get
			{
				return priority;
			}
		}

		public bool IsActive
		{
			get
			{
				return isActivated;
			}
			set
			{
				isActivated = value;
			}
		}

		void IHint.Deactivate()
		{
			Deactivate();
		}

		public bool IsMandatory
		{
			get
			{
				return isMandatory;
			}
		}

		public string UId
		{
			get
			{
				return uid;
			}
		}

		public bool CanIgnoreHiders
		{
			get
			{
				return canIgnoreHiders;
			}
		}

		public bool CanBeReplaced
		{
			get
			{
				return canBeReplaced;
			}
		}

		#endregion

		#region MonoBehaviour implementation

		protected virtual void ResetHint()
		{
			// The current handlers are removed first, so calling Start again leaves one copy of
			// each controller event handler.
			Unsubscribe();
			Start();
			wasReseted = true;
			TryToShow();
		}

		protected virtual void OnEnable()
		{
			if (shouldBeActivatedOnEnable)
				TryToShow();
			if (HintController.ShouldBeReseted && !wasReseted)
				ResetHint();
		}

		protected override void Start()
		{
			base.Start();
			HintController.RepeatYourRequests += TryToShow;
			HintController.Reset += ResetHint;
			HintController.HideHint += OnHide;
			HintController.TutorialFinished += HintController_TutorialFinished;
			TryToShow();
		}

		/// <summary>
		/// Hints already shown ignore this. A hint finishes when the event carries ANY or its own
		/// game type, so a hint with type ANY finishes only on an ANY event.
		/// </summary>
		protected virtual void HintController_TutorialFinished(HintGame obj)
		{
			if (wasShown)
				return;
			if (obj == HintGame.ANY ||
				obj == hintGameType)
			{
				Finish();
			}
		}

		public virtual void SendRequestToShow()
		{
			// WasIdShowed also records the uid when the tutorial was skipped, so after a skip
			// every request stops here.
			wasShown = HintController.WasIdShowed(uid);
			if (wasShown)
				return;
			HintController.RequestToBeShown(this);
		}

		void OnHide(bool shouldFinish)
		{
			if (canIgnoreHiders)
			{
				return;
			}

			if (isActivated && shouldFinish)
			{
				Finish();
			}
			else
			{
				OnDisable();
			}
		}

		protected virtual void TryToShow()
		{
			HintController.RequestToUpdateLobbyStatus();
			// RequestToUpdateLobbyStatus only schedules a check two frames later, so the lobby and
			// bingo flags read here predate it. For example, an onlyInLobby hint while
			// LobbyIsActive is false is marked to retry on enable and deactivated if active.
			if (this != null
				&& gameObject != null
				&& gameObject.activeInHierarchy
				&& HintController.IsTutorialEnabled
				&& ((onlyInLobby && HintController.LobbyIsActive)
				|| (onlyInBingo && HintController.BingoIsActive)
				|| (!onlyInBingo && !onlyInLobby)))
			{
				SendRequestToShow();
			}
			else
			{
				shouldBeActivatedOnEnable = true;
				if (isActivated)
				{
					Deactivate();
				}
			}
		}

		protected virtual bool Activate(Action onFinish)
		{
			// These refusals leave the callback uninvoked; the two below invoke it.
			if ((onlyInLobby && !HintController.LobbyIsActive)
				|| (onlyInBingo && !HintController.BingoIsActive)
				|| gameObject == null
				|| !gameObject.activeInHierarchy)
				return false;
			if (isActivated)
			{
				Debug.LogWarningFormat("{0} hint is already active", GetType().Name);
				onFinish.SendEvent();
				return false;
			}
			if (string.IsNullOrEmpty(uid) || uid == "-1")
			{
				Debug.LogWarningFormat("{0} has invalid uid = '{1}'", GetType().Name, uid);
				onFinish.SendEvent();
				return false;
			}
			this.onFinish = onFinish;
			isActivated = true;
			if (shouldBeOnTop && overlayPanel != null)
			{
				defaultDepth = overlayPanel.depth;
				overlayPanel.depth = DepthOfOverlyingPanel;
			}
			StartCoroutine(UpdateView());
			wasActivated = true;
			return true;
		}

		protected IEnumerator UpdateView()
		{
			if (isInactive)
				yield break;
			yield return new WaitForSeconds(DelayBeforeHintShown);
			if (!wasActivated)
			{
				wasShown = HintController.WasIdShowed(uid);
			}
			hintIsHidden = target == null;
			yield return new WaitForEndOfFrame();
		}

		protected void HideHint()
		{
			if (shouldBeOnTop && overlayPanel != null)
			{
				overlayPanel.depth = defaultDepth;
			}
			hintIsHidden = true;
			infoPopupShowId = -1;
		}

		protected virtual bool Deactivate()
		{
			if (!isActivated)
				return false;
			isActivated = false;
			HideHint();
			return true;
		}

		/// <summary>
		/// The uid is recorded before the callback so HintController.OnHintFinished sees it as
		/// shown, clears its current hint and deactivates this one; the trailing Deactivate then
		/// returns false. Clearing onFinish keeps a later Finish from invoking it again.
		/// </summary>
		protected virtual void Finish()
		{
			HintController.RememberHint(this);
			wasShown = true;
			onFinish.SendEvent();
			shouldBeActivatedOnEnable = false;
			onFinish = null;
			Deactivate();
		}

		private void Unsubscribe()
		{
			HintController.RepeatYourRequests -= TryToShow;
			HintController.Reset -= ResetHint;
			HintController.HideHint -= OnHide;
			HintController.TutorialFinished -= HintController_TutorialFinished;
		}

		protected void OnDisable()
		{
			if (!isActivated)
				return;
			if (shouldBeFinishedOnDeactivation)
			{
				Finish();
				return;
			}
			// The controller drops this as its current hint and asks every hint to request again.
			shouldBeActivatedOnEnable = true;
			HintController.OnHintDisabled();
			Deactivate();
		}

		protected override void OnDestroy()
		{
			Unsubscribe();
			base.OnDestroy();
		}

		#endregion
	}
}
