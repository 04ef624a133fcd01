/*
 * Keeps at most one current hint and persists the uids of shown hints in PlayerPrefs as a JSON
 * list. Hints call RequestToBeShown, and the completion callback OnHintFinished clears the current
 * hint and raises RepeatYourRequests so the others ask again. The component instance tracks
 * whether the regular and bingo games are active and turns the tooltips setting into a tutorial
 * reset or skip. Most state is static, and requests are ignored until an instance's Awake has
 * subscribed to OnHintChoosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Tutorial;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;
using UnityLibrary.Serialization;

namespace BelnoRix.Hint
{
	public class HintController : View
	{
		static IHint currentHint;

		[SerializeField]
		GameObject skipTutorialButton;
		[SerializeField]
		TutorialEndHint[] tutorialEndHints;
		[SerializeField]
		RegularGame regularGame;
		[SerializeField]
		RaceBettingView bettingView;
		[SerializeField]
		BingoGame bingoGame;
		[SerializeField]
		Lobby lobby;
		public static bool BingoIsActive;
		public static bool ShouldBeReseted;
		public static bool WasTutorialSkiped;

		/// <summary>
		/// Loaded lazily from PlayerPrefs by WasIdShowed or RememberHint and null until then.
		/// </summary>
		static List<string> showenId;
		static bool canBeEnabled = true;
		public static bool LobbyIsActive = true;
		const string IdListKey = "ShowenId";
		const string MandatoryKey = "IsMandatoryPassed";
		const string WasSkippedKey = "WasSkiped";

		#region Signals and properties

		[Inject]
		public GameSettings GameSettings { get; set; }

		[Inject]
		public StartTutorialSignal StartTutorialSignal { get; set; }

		[Inject]
		public StopTutorialSignal StopTutorialSignal { get; set; }

		#endregion

		#region Events

		/// <summary>
		/// Occurs on request to reshow hint, after it was closed by another object, e.g. game started
		/// </summary>
		public static event Action RepeatYourRequests;

		/// <summary>
		/// Occurs when tutorial was cleared.
		/// </summary>
		public static event Action Reset;

		/// <summary>
		/// Occurs when a hint was chosen to be shown
		/// </summary>
		public static event Action OnHintChoosen;

		/// <summary>
		/// Occurs when there is an incoming hint request.
		/// </summary>
		public static event Action OnRequestReceived;

		/// <summary>
		/// Occurs when hint view request to update LobbyIsActive
		/// </summary>
		public static event Action OnUpdateLobbyStatusRequest;

		public static event Action OnTooltipsChange;

		public static event Action<bool> HideHint;
		public static event Action<HintGame> TutorialFinished;

		#endregion

		#region Properties

		public static bool IsTutorialEnabled
		{
			get
			{
				return isTutorialEnabled;
			}
		}

		public static bool MandatoryExecuted
		{
			get
			{
				return PlayerPrefsManager.GetBool(MandatoryKey, false);
			}
		}

		#endregion

		public static void RequestToBeShown(IHint hint)
		{
			if (Tutorial.SimpleTutorialController.isStarted ||
                (!canBeEnabled && !hint.CanIgnoreHiders) ||
				OnHintChoosen == null)
			{
				return;
			}
			if (OnRequestReceived != null)
			{
				OnRequestReceived();
			}
			// A request replaces the current hint when it has higher priority, the current one is
			// inactive, or the priorities match and the current one can be replaced. For example,
			// with an active current hint of priority 2, a priority 3 request wins, while a
			// priority 2 request wins only if the current hint's CanBeReplaced is true. Activate's
			// result is not checked, so a refused hint still becomes current with IsActive false
			// and loses to the next request.
			if (currentHint == null)
			{
				currentHint = hint;
				currentHint.Activate(OnHintFinished);
				OnHintChoosen();
			}
			else if (currentHint.Priority < hint.Priority || !currentHint.IsActive
				|| (currentHint.Priority == hint.Priority && currentHint.CanBeReplaced))
			{
				currentHint.Deactivate();
				currentHint = hint;
				currentHint.Activate(OnHintFinished);
				OnHintChoosen();
			}
		}

		public void CheckLobbyStatus()
		{
			if (gameObject.activeInHierarchy)
				StartCoroutine(DelayedCheck());
		}

		/// <summary>
		/// Reads activeInHierarchy two frames after the request, and does nothing once the tutorial
		/// is skipped. RepeatYourRequests is raised only when a flag changed; since each hint's
		/// TryToShow requests another check, raising it every time would keep hints and checks
		/// triggering each other.
		/// </summary>
		System.Collections.IEnumerator DelayedCheck()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			if (!WasTutorialSkiped)
            {
				if (LobbyIsActive != regularGame.gameObject.activeInHierarchy ||
					bingoGame.gameObject.activeInHierarchy != BingoIsActive)
                {
					BingoIsActive = bingoGame.gameObject.activeInHierarchy;
					LobbyIsActive = regularGame.gameObject.activeInHierarchy;
					if (RepeatYourRequests != null)
						RepeatYourRequests();
                }
				GameObjectHelper.SetActive(skipTutorialButton, false);
            }
        }

		public static void RequestToUpdateLobbyStatus()
		{
			if (OnUpdateLobbyStatusRequest != null)
				OnUpdateLobbyStatusRequest();
		}

		#region MonoBehaviour imlementation

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			OnRequestReceived += CheckLobbyStatus;
			OnHintChoosen += HintController_OnHintChoosen;
			regularGame.RaceSelected += UpcomingRacesView_RaceSelected;
			OnTooltipsChange += HintController_OnTooltipsChange;
			OnUpdateLobbyStatusRequest += CheckLobbyStatus;
			foreach (var item in tutorialEndHints)
			{
				if (item != null)
					item.OnFinishButonPressed += OnTutorialFinished;
			}
			isTutorialEnabled = GameSettings.IsTooltipsEnabled;
			// The popup hints follow the same setting from the start, not only when it changes.
			MonoBehaviourSingletone<HPPopupHintController>.Instance.IsEnabled = isTutorialEnabled;
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		protected override void OnDestroy()
		{
			OnRequestReceived -= CheckLobbyStatus;
			OnHintChoosen -= HintController_OnHintChoosen;
			regularGame.RaceSelected -= UpcomingRacesView_RaceSelected;
			OnTooltipsChange -= HintController_OnTooltipsChange;
			OnUpdateLobbyStatusRequest -= CheckLobbyStatus;
			base.OnDestroy();
		}

		/// <summary>
		/// Raised through SetTutorialEnabled: enabling resets the tutorial, disabling skips it.
		/// </summary>
		void HintController_OnTooltipsChange()
		{
			if (isTutorialEnabled)
			{
				ResetTutorial();
			}
			else
			{
				SkipTutorial();
			}
		}

		static bool isTutorialEnabled;

		public static void SetTutorialEnabled(bool value)
		{
			isTutorialEnabled = value;

			OnTooltipsChange.SendEvent();
		}

		private void UpcomingRacesView_RaceSelected(IRaceInfo obj)
		{
			if (!WasTutorialSkiped)
				WasTutorialSkiped = PlayerPrefsManager.GetBool(WasSkippedKey, false);
			if (!WasTutorialSkiped)
				GameObjectHelper.SetActive(skipTutorialButton, false);
			LobbyIsActive = false;
		}

		private void HintController_OnHintChoosen()
		{
			GameObjectHelper.SetActive(skipTutorialButton, false);
		}

		#endregion

		public void OnTutorialFinished(HintGame hintGame)
		{
			WasTutorialSkiped = true;
			if (TutorialFinished != null)
				TutorialFinished(hintGame);
		}

		public static bool WasIdShowed(string uid)
		{
			// Once the tutorial is skipped, in memory or in PlayerPrefs, the uid is added and the
			// list saved, so every hint asking afterwards counts as shown. For example, after
			// SkipTutorial an unseen uid is added here and true is returned.
			if (showenId == null)
				TryToLoadList();
			if (!WasTutorialSkiped)
				WasTutorialSkiped = PlayerPrefsManager.GetBool(WasSkippedKey, false);
			if (WasTutorialSkiped)
			{
				if (!showenId.Contains(uid))
					showenId.Add(uid);
				string serialized;
				JsonSerializer.Serialize(showenId, out serialized);
				PlayerPrefsManager.SetString(IdListKey, serialized);
			}
			var result = showenId.Contains(uid);
			return result;
		}

		static void OnHintFinished()
		{
			// Only clears a hint whose uid was recorded; HintBase.Finish records it before
			// invoking this callback, whereas the refusal paths in Activate do not, so those leave
			// the current hint in place.
			if (currentHint == null || !WasIdShowed(currentHint.UId))
				return;
			currentHint.Deactivate();
			currentHint = null;
			RepeatYourRequests.SendEvent();
		}

		/// <summary>
		/// Used when a hint is disabled without finishing: clears the current hint without
		/// deactivating it and lets every hint request again.
		/// </summary>
		public static void OnHintDisabled()
		{
			currentHint = null;
			RepeatYourRequests.SendEvent();
		}

        public static void DisableCurrentHint()
        {
			currentHint = null;
        }

		static void TryToLoadList()
		{
			if (PlayerPrefs.HasKey(IdListKey))
			{
				string serialized = PlayerPrefsManager.GetString(IdListKey, string.Empty);
				showenId = JsonSerializer.Deserialize<string[]>(serialized).ToList();
			}
			else
			{
				showenId = new List<string>();
			}
		}

		/// <summary>
		/// Clears the shown list and the mandatory and skip flags; Reset makes each subscribed
		/// HintBase rerun ResetHint, and the lobby check follows.
		/// </summary>
		public void ResetTutorial()
		{
			showenId = new List<string>();
			PlayerPrefs.DeleteKey(IdListKey);
			canBeEnabled = true;
			PlayerPrefsManager.SetBool(MandatoryKey, false);
			WasTutorialSkiped = false;
			PlayerPrefsManager.SetBool(WasSkippedKey, false);
			Reset.SendEvent();
			CheckLobbyStatus();
		}

		public void SkipTutorial()
		{
			// The skip flag is persisted only when a hint is current; otherwise it lasts in memory
			// only. OnTutorialFinished with ANY then finishes every subscribed hint not yet shown.
			WasTutorialSkiped = true;
			if (currentHint != null)
			{
				RememberHint(currentHint);
				PlayerPrefsManager.SetBool(WasSkippedKey, true);
				currentHint.Deactivate();
			}
			OnTutorialFinished(HintGame.ANY);
		}

		private void OnDisable()
		{
			// Once a mandatory hint has been finished, disabling this component skips the rest of
			// the tutorial.
			if (MandatoryExecuted)
			{
				SkipTutorial();
			}
		}


		public static void DisableHints()
		{
			canBeEnabled = false;
		}

		public static void RepeatYourRequest()
		{
			if(RepeatYourRequests != null)
				RepeatYourRequests();
		}

		public static void EnableHints()
		{
			canBeEnabled = true;
			RepeatYourRequest();
		}

		/// <summary>
		/// Leaves the hint current but marks it inactive, so the next RequestToBeShown replaces it.
		/// </summary>
		public static void DeactivatecurrentHint()
		{
			if (currentHint != null)
				currentHint.IsActive = false;
		}

		public static void RememberHint(IHint hint)
		{
			if (showenId == null)
				TryToLoadList();
			if (!showenId.Contains(hint.UId))
				showenId.Add(hint.UId);
			if (hint.IsMandatory)
				PlayerPrefsManager.SetBool(MandatoryKey, true);
			string serialized;
			JsonSerializer.Serialize(showenId, out serialized);
			PlayerPrefsManager.SetString(IdListKey, serialized);
		}
	}
}
