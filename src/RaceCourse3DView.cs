/*
 * Controls the 3D race scene. Start wires the results panel, runner events, client-binding and
 * reload signals and notification deep links, and OnDestroy removes them. A race details panel is
 * created in Awake, shown in Start and given a delayed demo that ends after the race starts. When
 * the replay finishes, the results are shown and a timer leaves for the back scene. Collecting
 * closes the player's closable bets on this race, or offers a new bingo bet when every bingo bet
 * lost, then goes back, with a coins animation when any bet won or was cancelled.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Tables = UnityLibrary.Tables;
using Network = UnityLibrary.Network;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using BelnoRix;
using BelnoRix.Tutorial;

public class RaceCourse3DView : strange.extensions.mediation.impl.View
{
	[Inject]
	public RunnerController RunnerController { get; set; }

	[Inject]
	public RaceController RaceController { get; set; }

	[Inject]
	public BelnoRix.IHPTablesManager Tables { get; set; }

	[Inject]
	public BelnoRix.BindClientStubSignal BindClientStubSignal { get; set; }

	[Inject]
	public BelnoRix.BindClientSignal BindClientSignal { get; set; }

	[Inject]
	public BelnoRix.CloseBetsSignal CloseBetsSignal { get; set; }

    [Inject]
    public BelnoRix.StopTutorialSignal StopTutorialSignal { get; set; }

	[Inject]
	public ReloadRaceSignal ReloadSignal { get; set; }

	[Inject]
	public BelnoRix.IRaceContextData RaceContextData { get; set; }

    /// <summary>
    /// Injected; used by the bingo branch of CollectCoins.
    /// </summary>
    [Inject]
    public BelnoRix.ShowNewBingoBetSignal ShowNewBingoBetSignal { get; private set; }

	[UnityEngine.SerializeField]
	UnityLibrary.Debugging.SceneNGUILoader sceneLoader;

	/// <summary>
	/// Seconds that DoReturnToLobbyDelayed waits after the replay finishes; the default of 180 is
	/// three minutes.
	/// </summary>
	[UnityEngine.SerializeField]
	int backDelayAfterRace = 180;

    [UnityEngine.SerializeField]
    string backSceneName = "Lobby";

	[UnityEngine.SerializeField]
	BelnoRix.CoinsFlyView coinsFlyView;

	[UnityEngine.SerializeField]
    BelnoRix.Gui.RaceResultsLoader raceResults;

    [UnityEngine.SerializeField]
    RaceDetailsView raceDetailsViewPrefab;

    [UnityEngine.SerializeField]
    float showRaceDetailsViewDelay = 0.5f;

    [UnityEngine.SerializeField]
    float finishRaceDetailsDemoDelay = 3f;

    [UnityEngine.SerializeField]
    UILabel backButtonLabel;

    /// <summary>
    /// Maps the controller's bet type to back-button text. The first entry whose key matches and
    /// whose value is non-empty wins; otherwise the label keeps its existing text.
    /// </summary>
    [UnityEngine.SerializeField]
    List<BetTypeNameMapping> betTypeNameMap = new List<BetTypeNameMapping>();

    RaceDetailsView raceDetailsView;

    /// <summary>
    /// True while DelayedShowRaceDetails is still waiting; OnRaceStarted reads it to choose the
    /// finish delay.
    /// </summary>
    bool raceDetailsDemoInitialization;

	protected override void Awake()
	{
		base.Awake();

		this.Check("sceneLoader", sceneLoader != null, LogType.Warning);
        this.Check("backButtonLabel", backButtonLabel != null, LogType.Warning);
		this.Check("coinsFlyView", coinsFlyView != null, LogType.Warning);

        // The panel is created from the prefab as a child of this view, reset locally and hidden.
        // With no prefab, raceDetailsView stays null and every later use is skipped.
        if (this.Check("flagRaceLabelsPrefab", raceDetailsViewPrefab != null, LogType.Warning))
        {
            raceDetailsView = UnityEngine.Object.Instantiate(raceDetailsViewPrefab);
            raceDetailsView.transform.parent = transform;
            raceDetailsView.transform.ResetLocal();
            raceDetailsView.Hide();
        }
	}

    /// <summary>
    /// During the tutorial, Back stops the tutorial through the signal instead of loading the back
    /// scene; it never does both.
    /// </summary>
    public void Back()
    {
        // if we are in tutorial interrupt all chain and restart the tutorial from the begining
        if (SimpleTutorialController.isStarted && StopTutorialSignal != null)
        {
            StopTutorialSignal.Dispatch();
        }
        else
        {
            LoadBackScene();
        }
    }

	protected override void Start()
	{
		base.Start();

		if (this.Check("raceResults", raceResults != null, LogType.Warning))
		{
			raceResults.ViewRaceClicked += OnViewRaceClicked;
			raceResults.CollectAllClicked += OnCollectAllClicked;
			raceResults.CloseClicked += OnCloseClicked;
		}

        this.Check("RaceController", RaceController != null, LogType.Warning);

		if (this.Check("RunnerController", RunnerController != null, LogType.Warning))
		{
			RunnerController.ReplayFinished += OnReplayFinished;
            RunnerController.RaceStarted += OnRaceStarted;
		}

		if (this.Check("BindClientStubSignal", BindClientStubSignal != null, LogType.Warning))
		{
			BindClientStubSignal.AddListener(OnBindClient);
		}

		if (this.Check("BindClientSignal", BindClientSignal != null, LogType.Warning))
		{
			BindClientSignal.AddListener(OnBindClient);
		}

		if (this.Check("ReloadSignal", ReloadSignal != null, LogType.Warning))
		{
			ReloadSignal.AddListener(OnReloadRaceSignal);
		}

        // The mapping is looked up once, so a bet type change after Start does not relabel the
        // button.
        var betTypeMapping = betTypeNameMap.FirstOrDefault(m => m.Key == RaceController.BetType);

        if (betTypeMapping != null && !string.IsNullOrEmpty(betTypeMapping.Value))
        {
            backButtonLabel.SetLabel(betTypeMapping.Value);
        }

        NotificationManagerBase.DeepLink += OnNotificationDeepLink;
        // Called once with null so a deep link already pending when the scene starts is handled at
        // once; the payload argument is not read.
        OnNotificationDeepLink(null);

        if (raceDetailsView != null)
        {
            // The panel gets the race info immediately, while its demo starts only after
            // showRaceDetailsViewDelay.
            raceDetailsView.Show(RaceController.RaceInfo);
            StartCoroutine(DelayedShowRaceDetails(showRaceDetailsViewDelay));
        }
	}

	/// <summary>
	/// Initializes reday-to-show race details.
	/// </summary>
	/// <returns>Coroutine process.</returns>
	/// <param name="delay">Delay in seconds before showing.</param>
    IEnumerator DelayedShowRaceDetails(float delay)
    {
        raceDetailsDemoInitialization = true;
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        else // just to skip other execution in this very frame
        {
            yield return new WaitForEndOfFrame();
        }

        if (raceDetailsDemoInitialization && raceDetailsView != null)
        {
            // Once the wait ends InitDemo runs with a zero argument; the flag is cleared
            // afterwards whether or not the panel exists.
            raceDetailsView.InitDemo(0f);
        }

        raceDetailsDemoInitialization = false;
    }

    void OnRaceStarted()
    {
        // If the race starts while the demo is still pending, finishing waits
        // finishRaceDetailsDemoDelay; otherwise it finishes at once. With defaults, a start at 0.2
        // s sees the flag set, so the demo starts at 0.5 s and finishes at 3.2 s.
        StartCoroutine(DelayedFinishRaceDetailsDemo(raceDetailsDemoInitialization ? finishRaceDetailsDemoDelay : 0f));
    }

    IEnumerator DelayedFinishRaceDetailsDemo(float delay)
    {
        // With zero delay FinishDemo runs inside the StartCoroutine call, because a coroutine runs
        // up to its first yield immediately.
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (raceDetailsView != null)
        {
            raceDetailsView.FinishDemo();
        }
    }

	void OnReloadRaceSignal()
	{
		ReloadScene();
	}

	void OnBindClient()
	{
		// Both the stub and the real bind signal lead here. Binding a client loads the back scene
		// directly, bypassing the tutorial check in Back.
		LoadBackScene();
	}

	void OnCollectAllClicked()
	{
		CollectCoins();
	}

	void OnCloseClicked()
	{
		Back();
	}

	void OnViewRaceClicked()
	{
		ReloadScene();
	}

	public void ReloadScene()
	{
		if (sceneLoader == null)
		{
			return;
		}

		// With no context data or scene name, the active scene is reloaded by name. Otherwise the
		// context scene is loaded, with its asset bundle keys when there are any, and only when
		// the controller has race info; if it has none, nothing loads.
		if (RaceContextData == null
		    || string.IsNullOrEmpty(RaceContextData.SceneName))
		{
			sceneLoader.LoadLevel(SceneManager.GetActiveScene().name);
		}
		else if (RaceController.RaceInfo != null)
		{
			if (RaceContextData.AssetBundleKeys != null
			    && RaceContextData.AssetBundleKeys.Any())
			{
				sceneLoader.LoadLevel(RaceContextData.SceneName, RaceContextData.AssetBundleKeys);
			}
			else
			{
				sceneLoader.LoadLevel(RaceContextData.SceneName);
			}
		}
	}


	public void CollectCoins()
	{
        // Collecting needs a valid event key; without one nothing happens and the view stays as it
        // is.
        if (RaceController == null
            || RaceController.RaceInfo == null
            || RaceController.RaceInfo.EventKey == null
            || RaceController.RaceInfo.EventKey.IsValid == false)
        {
            return;
        }

        // With no tables nothing happens either, not even Back.
        if (Tables != null)
        {
			// Only closable bets placed on this race with this controller's bet type are
			// collected.
			var bets = Tables.GetRecords<BetRecord.Info>()
				.Where(b => b.IsPlacedOnRace(RaceController.RaceInfo.EventKey, RaceController.BetType)
					&& b.IsClosable)
				.ToList();
			
			// Computed before closing, so the callback still knows whether any bet won or was
			// cancelled.
			var IsWonOrRefund = bets.Any(b => b.BetStatus == BetStatus.Won || b.BetStatus == BetStatus.Cancelled);

            if (bets.Any())
            {
            	if (raceResults != null)
            	{
		            raceResults.Hide();
            	}

                // if every bingo bet has lost then offer a new bingo bet
                // in another case first step is close all bets
                if (RaceController.BetType == BetType.Bingo
                    && bets.All(b => b.BetStatus == BetStatus.Lost))
                {
                    // Both callbacks are empty, so this branch neither animates coins nor leaves
                    // the scene.
                    ShowNewBingoBetSignal.Dispatch(
                        RaceController.RaceInfo.EventKey,
                        bets,
                        () =>
                        {
                            // nothing to do
                        },
                        (e) =>
                        {
                            // nothing to do
                        });
                }
                else
                {
                     // On success in the tutorial, coins fly only when a bet won or was cancelled,
                     // and the scene is never left. Outside the tutorial the view returns through
                     // Back. An HTTP error also goes back.
                     CloseBetsSignal.Dispatch(
                    RaceController.BetType,
                    bets,
                    () =>
                    {
                        if (SimpleTutorialController.isStarted)
                        {
                            if (IsWonOrRefund && coinsFlyView != null && coinsFlyView.gameObject.activeSelf)
                            {
                                coinsFlyView.AddCoins(1L, PlayerCoinsSource.BetsClose, null, null);
                            }
                        }
                        else
                        {
                            // Every bet lost, so there is nothing to animate and the view leaves
                            // at once.
                            if (!IsWonOrRefund)
                            {
                                Back();
                            }
                            else if (coinsFlyView != null && coinsFlyView.gameObject.activeSelf)
                            {
                                // Back is passed as the last AddCoins argument rather than called
                                // here, so leaving depends on AddCoins invoking it.
                                coinsFlyView.AddCoins(
                                    1L,
                                    PlayerCoinsSource.BetsClose,
                                    null,
                                    () =>
                                    {
                                        Back();
                                    });
                            }
                            else
                            {
                                // With the coins view missing or inactive, the view leaves without
                                // an animation.
                                Back();
                            }
                        }
                    },
                    (httpError) =>
                    {
                        Back();
                    });
                }
            }
            else
			{
				Debug.LogWarning("RaceCourse3DView failed to callect race bets due to no bets to collect");
				// No matching bets still leaves the scene.
				Back();
			}
        }
	}

    void OnNotificationDeepLink(string payload)
    {
        BelnoRix.ISportEventKey sportEventType;
        BelnoRix.BetType betType;

        if (NotificationManagerBase.GetDeepLinkRaceInfo(out sportEventType, out betType)
            && sportEventType != null
            && sportEventType.IsValid)
        {
            // A race deep link is acted on only when it points elsewhere: a different race, or a
            // different bet type, where an Undefined link type counts as matching a Lobby
            // controller. For example, a link to this same race with Undefined while the
            // controller is Lobby is ignored here and falls through to the bet-type check below.
            if (RaceController == null
                || RaceController.RaceInfo == null
                || RaceController.RaceInfo.EventKey != sportEventType
                || (betType != RaceController.BetType
                    && (betType != BetType.Undefined || RaceController.BetType != BetType.Lobby)))
            {
                Debug.LogFormat(
                    "RaceCourse3DView started deep link with sportEventType='{0}', betType='{1}'...",
                    sportEventType,
                    betType);

                // if we are in tutorial interrupt all chain and restart the tutorial from the begining
                if (SimpleTutorialController.isStarted && StopTutorialSignal != null)
                {
                    StopTutorialSignal.Dispatch();
                }
                else
                {
                    // The requested bet type is stored in the static Lobby.betType before Back
                    // loads the back scene; in the tutorial branch it is not stored.
                    BelnoRix.Gui.Lobby.betType = betType;
                    Back();
                }

                // Returning here skips the bet-type check below, so one call triggers at most one
                // Back or tutorial stop.
                return;
            }
        }

        // A bet-type link is acted on whenever one is reported, even when it equals the current
        // bet type.
        if (NotificationManagerBase.GetDeepLinkBetType(out betType))
        {
            Debug.LogFormat(
                "RaceCourse3DView started deep link with betType='{0}'...",
                betType);

            // if we are in tutorial interrupt all chain and restart the tutorial from the begining
            if (SimpleTutorialController.isStarted && StopTutorialSignal != null)
            {
                StopTutorialSignal.Dispatch();
            }
            else
            {
                BelnoRix.Gui.Lobby.betType = betType;
                Back();
            }
        }
    }

	protected override void OnDestroy()
	{
        // Unsubscribes everything Start subscribed. This includes the static DeepLink event, which
        // would otherwise keep a reference to the destroyed view. The results panel is also
        // hidden.
        if (RunnerController != null)
        {
		    RunnerController.ReplayFinished -= OnReplayFinished;
            RunnerController.RaceStarted -= OnRaceStarted;
        }

		if (raceResults != null)
		{
            raceResults.CollectAllClicked -= OnCollectAllClicked;
            raceResults.CloseClicked -= OnCloseClicked;
            raceResults.ViewRaceClicked -= OnViewRaceClicked;
			raceResults.Hide();
		}

		if (BindClientStubSignal != null)
		{
			BindClientStubSignal.RemoveListener(OnBindClient);
		}

		if (BindClientSignal != null)
		{
			BindClientSignal.RemoveListener(OnBindClient);
		}

		if (ReloadSignal != null)
		{
			ReloadSignal.RemoveListener(OnReloadRaceSignal);
		}

        NotificationManagerBase.DeepLink -= OnNotificationDeepLink;

		base.OnDestroy();
	}

	void OnReplayFinished()
	{
		// The return timer starts before the results are shown and is not cancelled by Collect or
		// Close. Back therefore runs backDelayAfterRace seconds later unless this view has been
		// destroyed by then.
		StartCoroutine(DoReturnToLobbyDelayed());

		if (raceResults != null && RaceController.RaceInfo != null)
		{
			raceResults.Show(RaceController.RaceInfo, RaceController.BetType, true);
		}
	}

	IEnumerator DoReturnToLobbyDelayed()
	{
		yield return new WaitForSeconds(backDelayAfterRace);
		Back();
	}

	void LoadBackScene()
	{
		if (sceneLoader != null)
		{
			sceneLoader.LoadLevel(backSceneName);
		}
	}

	/// <summary>
	/// A concrete serializable subclass, so the mapping list can be stored and edited as serialized
	/// data.
	/// </summary>
	[Serializable]
	private class BetTypeNameMapping : UnityLibrary.Additions.UnityKeyValuePair<BetType, string>
	{
	}

	/// <summary>
	/// Parameterless signal; dispatching it makes this view reload the race scene through
	/// ReloadScene.
	/// </summary>
	public class ReloadRaceSignal : strange.extensions.signal.impl.Signal
	{
	}
}
