/*
 * Unity view for one race that shows the course name, flag, runner coloration and race time. It
 * toggles bet-status panels for the state its mediator computes and raises Clicked with the
 * current race. Show stores the race and forwards it to the mediator at once, or through a
 * coroutine that waits for initialization. Race time runs as a restartable coroutine that moves
 * from a countdown to an about-to-start text to an awaiting-result text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using BelnoRix;
using BelnoRix.Gui;
using static BelnoRix.Gui.RaceView2;

public class ReplacableRaceView : View, IRaceView
{
	#region Variables
	[Serializable]
	private class ColorationViewMapping : UnityKeyValuePair<SportEventType, ColorationView>
	{}

	[Space (5f)]
	[Header ("Race Time")]
	[SerializeField] protected TimeoutView timeoutView;
	[SerializeField] private string aboutToStartText = "About to start...";
	[SerializeField] private string awaitingResultText = "Race pending...";
	[SerializeField] private string raceLiveText = "Live...";

	[Space (5f)]
	[Header ("Bet status")]
	[SerializeField] protected GameObject canBetView;
	[SerializeField] protected EstimatedWinView estimatedWinView;
	[SerializeField] protected GameObject raceWonView;
	[SerializeField] protected GameObject raceLostView;
	[SerializeField] protected GameObject undefinedView;
	[SerializeField] protected GameObject raceCancelledView;
	[SerializeField] protected GameObject raceLiveView;
	[Space (5f)]
	[Header ("Race info")]
	[SerializeField] protected FlagView flagView;
	[SerializeField] private UILabel racecourseNameLabel;
	[SerializeField] protected EventButton infoButton;
	[SerializeField] private List<ColorationViewMapping> colorationViewList = new List<ColorationViewMapping> ();
	[SerializeField] protected GameObject runnerIcon;

	protected IDateTimeProvider dateTimeProvider;
	protected IReplacableRaceMediator mediator;
	protected bool initialized;
	protected int aboutToStartDuration;
	protected IRaceInfo raceInfo;
	private Coroutine showRaceTimeCoroutine;
	private RaceInfoPopup raceInfoPopup = new RaceInfoPopup ();
	#endregion

	public event Action<IRaceInfo> Clicked;

	[Inject]
	public LoadRaceInfoSignal LoadRaceInfoSignal { get; set; }

	protected override void Awake ()
	{
		base.Awake ();

		// The timeout view is activated only when this check passes; the results of the remaining
		// checks are not used here.
		if (this.Check ("timeoutView", timeoutView != null, LogType.Warning)) {
			timeoutView.gameObject.SetActive (true);
		}

		this.Check ("aboutToStartText", !string.IsNullOrEmpty (aboutToStartText), LogType.Warning);
		this.Check ("awaitingResultText", !string.IsNullOrEmpty (awaitingResultText), LogType.Warning);
		this.Check ("raceLiveText", !string.IsNullOrEmpty (raceLiveText), LogType.Warning);
		this.Check ("racecourseNameLabel", racecourseNameLabel != null, LogType.Warning);
		this.Check ("runnerIcon", runnerIcon != null, LogType.Warning);
		// Expects one mapping per SportEventType value, each with a coloration view, because
		// ShowRunnerIcon calls Hide on every mapped Value.
		this.Check ("colorationViewList", colorationViewList != null && Enum.GetValues (typeof(SportEventType)).Length == colorationViewList.Count &&
			System.Linq.Enumerable.All (colorationViewList, m => m != null && m.Value != null), LogType.Warning);
	}

	protected override void OnDestroy ()
	{
		if (infoButton != null)
			infoButton.Clicked -= OnInfoButtonClicked;

		base.OnDestroy ();
	}

	private void OnClick ()
	{
		// Clicks on an inactive view, such as after Hide, send no event.
		if (!gameObject.activeSelf)
			return;

		// call event event subscribers.
		EventSender.SendEvent (Clicked, raceInfo);
	}

	#region Methods
	public void Show (IRaceInfo raceInfo)
	{
		this.raceInfo = raceInfo;
		gameObject.SetActive (true);

		// Until initialized is true the mediator call goes through CallShow. Each such Show starts
		// its own coroutine.
		if (initialized)
			mediator.Show (raceInfo);
		else
			StartCoroutine (CallShow (raceInfo));
	}

	public void Hide ()
	{
		// Clearing raceInfo makes the info button do nothing until the next Show.
		raceInfo = null;
		gameObject.SetActive (false);
	}

	public void ReplaceBet ()
	{
		// Before initialization the request is only logged; it is not queued.
		if (initialized)
			mediator.ReplaceBet (raceInfo);
		else
			Debug.LogWarningFormat (this, "Cannot replace bet: view is not initialized");
	}

	protected void OnInfoButtonClicked ()
	{
		if (infoButton != null && raceInfo != null)
			raceInfoPopup.Show (raceInfo.EventKey, infoButton.transform, LoadRaceInfoSignal);
	}
	#endregion

	#region Virtual methods
	public virtual void UpdateViewState (IRaceInfo raceInfo, RaceViewState newViewState)
	{
		// Each panel is on only for its own state. EstWin and NoOdds turn all of these panels off;
		// estimated winnings are handled by UpdateEstimatedWinView.
		GameObjectHelper.SetActive (canBetView, newViewState == RaceViewState.CanBet);
		GameObjectHelper.SetActive (raceWonView, newViewState == RaceViewState.RaceWon);
		GameObjectHelper.SetActive (undefinedView, newViewState == RaceViewState.Undefined);
		GameObjectHelper.SetActive (raceLostView, newViewState == RaceViewState.RaceLost);
		// The live panel follows the race status, not the resolved state, so a live race resolved
		// to EstWin shows it too.
		GameObjectHelper.SetActive (raceLiveView, raceInfo.RaceStatus == RaceStatus.Live);
		GameObjectHelper.SetActive (raceCancelledView, newViewState == RaceViewState.RaceCancelled ||
			newViewState == RaceViewState.BetCancelled);
	}
	#endregion

	#region Protected methods
	protected virtual void UpdateEstimatedWinView (RaceViewState raceViewState, BetType beyType)
	{
		// Estimated winnings stay hidden while the race is live, even in EstWin.
		if (raceViewState == RaceViewState.EstWin && raceInfo.RaceStatus != RaceStatus.Live && estimatedWinView != null)
			estimatedWinView.Show (raceInfo, beyType);
		else if (estimatedWinView != null)
			estimatedWinView.Hide ();
	}
	#endregion

	#region Courotines
	private IEnumerator CallShow (IRaceInfo raceInfo)
	{
		// Checks at the end of each frame, then uses the race captured at the start, even if Show
		// or Hide ran in the meantime.
		while (!initialized) {
			yield return new WaitForEndOfFrame ();
		}
		mediator.Show (raceInfo);
	}

	private IEnumerator DoShowRaceTime (DateTime raceStartTime, RaceStatus raceStatus)
	{
		if (timeoutView == null)
			yield break;

		if (raceStatus == RaceStatus.Live || raceStatus == RaceStatus.Finished ||
		    raceStatus == RaceStatus.Cancelled || raceStatus == RaceStatus.Undefined)
		{
			timeoutView.Hide ();
			yield break;
		}

		// Seconds until the start by the injected clock; this is negative once the start has
		// passed.
		float timeToRace = (float)(raceStartTime - dateTimeProvider.UtcNow).TotalSeconds;
		if (timeToRace > 0) {
			timeoutView.Show (raceStartTime);
			yield return new WaitForSeconds (timeToRace);
			// Recomputed after the wait so that frame delay is counted; the result is near zero or
			// slightly negative.
			timeToRace = (float)(raceStartTime - dateTimeProvider.UtcNow).TotalSeconds;
		}

		// The about-to-start window extends past the start time. For example, a start 10 s ago
		// with a 60 s duration gives 50 s of about-to-start text.
		float timeToShowAwaitingResultText = timeToRace + aboutToStartDuration;
		if (timeToShowAwaitingResultText > 0) {
			timeoutView.TimeOutTemplate = aboutToStartText;
			timeoutView.Show (raceStartTime);
			yield return new WaitForSeconds (timeToShowAwaitingResultText);
		}
		// Reached at once when the window has already elapsed; this text then stays until the
		// coroutine is replaced.
		timeoutView.TimeOutTemplate = awaitingResultText;
		timeoutView.Show (raceStartTime);
	}
	#endregion

	#region IRaceView implementation
	string IRaceView.CountryId {
		set {
			if (flagView != null) {
				flagView.Hide ();
				flagView.Show (value);
			}
		}
	}

	string IRaceView.RacecourseName {
		set {
			racecourseNameLabel.text = value;
		}
	}

	bool IRaceView.HasInfo {
		set {
			GameObjectHelper.SetActive (infoButton, value);
		}
	}

	void IRaceView.ShowRaceTime (DateTime raceStartTime, RaceStatus raceStatus)
	{
		// Unity cannot start a coroutine on an inactive object, so hidden views skip the time
		// display.
		if (!gameObject.activeInHierarchy)
			return;

		// Stopping the old coroutine keeps one timer at a time, so stale waits cannot overwrite
		// the new text.
		if (showRaceTimeCoroutine != null)
			StopCoroutine (showRaceTimeCoroutine);

		showRaceTimeCoroutine = StartCoroutine (DoShowRaceTime (raceStartTime, raceStatus));
	}

	void IRaceView.ShowRunnerIcon (SportEventType sportEventType, int colorationId)
	{
		ColorationView colorationView = null;
		// If no mapping exists, colorationView stays null and every mapped view is hidden.
		ColorationViewMapping colorationViewMapping = colorationViewList.Find (p => p.Key == sportEventType);
		if (colorationViewMapping != null)
			colorationView = colorationViewMapping.Value;
		
		foreach (var vm in colorationViewList) {
			if (vm.Value != colorationView)
				vm.Value.Hide ();
		}

		if (colorationView != null)
			colorationView.Show (sportEventType, colorationId);
	}
	#endregion
}
