/*
 * Connects a random competitor bet view to the running race. The view starts inactive and is shown
 * startDelay seconds after the runner controller raises RaceStarted. When the view starts a spin,
 * a random in-play bet is dispatched through PlaceInPlayRndBetSignal. A successful result is
 * turned into the open bets for this race and passed back to the view. Errors and the view's hide
 * and back-to-lobby events are forwarded as the Error, SlotMachineHidden and BackToLobbyRequest
 * actions through EventSender.
 */
using System;
using System.Collections;
using System.Linq;
using BelnoRix;
using BelnoRix.Networking;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

public class InplayBettingController : View
{
    [SerializeField]
    private RandomCompetitorBetView rcbView;
    /// <summary>
    /// Seconds between RaceStarted and the view appearing, counted by WaitForSeconds in scaled game
    /// time.
    /// </summary>
    [SerializeField]
    private float startDelay = 3f;

    [Inject]
    public RaceController RaceController { get; set; }

    [Inject]
    public IHPTablesManager Tables { get; set; }
    
    [Inject]
    public Constants Constants { get; set; }
    
    [Inject]
    public IRaceContextData RaceContextData { get; set; }

    [Inject]
    public PlaceInPlayRndBetSignal PlaceInPlayRndBetSignal { get; set; }

    public Action SlotMachineHidden;
    public Action BackToLobbyRequest;
    public Action Error;

    protected override void Start()
    {
        base.Start();
        if (!this.Check("rcbView", rcbView != null)) { 
            return;
        }
        rcbView.SpinFinished += OnSpinFinished;
        rcbView.Hidden += OnHidden;
        rcbView.SpinStarted += SpinStarted;
        rcbView.BackToLobbyRequest += InvokeBackToLobbyRequest;
        rcbView.Error += InvokeError;
        // Kept inactive until DelayedShow calls Show.
        rcbView.gameObject.SetActive(false);
        // Without a runner controller at Start, this component never shows the view.
        if (RaceController.RunnerController != null)
        {
            RaceController.RunnerController.RaceStarted += OnRaceStarted;
        }
    }

    private void OnRaceStarted()
    {
        StartCoroutine(DelayedShow(startDelay));
    }

    /// <summary>
    /// If the race info is gone when the delay ends, nothing is shown.
    /// </summary>
    IEnumerator DelayedShow(float delay) {
        yield return new WaitForSeconds(delay);
        if (RaceController.RaceInfo != null)
        {
            rcbView.Show(RaceController.RaceInfo, RaceController.BetType);
        }
    }

    private void InvokeError()
    {
        EventSender.SendEvent(Error);
    }

    /// <summary>
    /// Logs the message as a warning, then raises Error through the parameterless overload.
    /// </summary>
    private void InvokeError(string s)
    {
        Debug.LogWarning(s);
        InvokeError();
    }

    private void InvokeBackToLobbyRequest() {
        EventSender.SendEvent(BackToLobbyRequest);
    }

    private void OnPlaceBetError(IHttpError error)
    {
        InvokeError(error.Message);
    }
    
    /// <summary>
    /// Each spin places one random in-play bet using the current race's event key and bet type, the
    /// last stake and the bet count cap; the outcome comes back to OnBetSuscses or OnPlaceBetError.
    /// </summary>
    void SpinStarted()
    {
        var request = new InPlayRndBetRequestData(RaceController.RaceInfo.EventKey, RaceController.BetType, RaceContextData.LastStake);
        PlaceInPlayRndBetSignal.Dispatch(request, MaxBetCountForRace(), OnBetSuscses, OnPlaceBetError);
    }
    
    void OnBetSuscses(PlaceBetResult betResult)
    {
        if (betResult != PlaceBetResult.Success)
        {
            InvokeError(string.Format("InplaybettingController reicived bet result '{0}'", betResult));
            return;
        }
        // Keeps bets on this race's event key and bet type whose status is neither Closed nor
        // Waiting; bets is a deferred LINQ query, so the filter runs again each time it is
        // enumerated, including by Any.
        Func<BetRecord.Info, bool> betFilter = b =>
            b.IsPlacedOnRace(RaceController.RaceInfo.EventKey, RaceController.BetType) && b.BetStatus != BetStatus.Closed
                                           && b.BetStatus != BetStatus.Waiting
                                           && b.IsPlacedOnRace(RaceController.RaceInfo.EventKey, RaceController.BetType);
        var bets = Tables.GetRecords<BetRecord.Info>().Where(betFilter);
        if (!bets.Any()) {
            InvokeError(string.Format("InplaybettingController reicived empty bets, after getting betResult = '{0}'", betResult));
            return;
        }
        rcbView.SetWiners(bets);
    }

    /// <summary>
    /// Returns 0 when tables, race info or Constants are missing; otherwise returns the limit
    /// Constants gives for the bet type and number of runners.
    /// </summary>
    int MaxBetCountForRace()
    {
        if (Tables == null || RaceController.RaceInfo == null)
        {
            return 0;
        }
        int maxBetcount = 0;
        if (Constants != null)
        {
            maxBetcount = Constants.GetMaxBetCount(RaceController.BetType, RaceController.RaceInfo.RunnerCount);
        }
        return maxBetcount;
    }

    void OnHidden()
    {
        EventSender.SendEvent(SlotMachineHidden);
    }

    void OnSpinFinished()
    {
    }

    protected override void OnDestroy()
    {
        if (rcbView != null)
        {
            rcbView.SpinFinished -= OnSpinFinished;
            rcbView.Hidden -= OnHidden;
            rcbView.SpinStarted -= SpinStarted;
            rcbView.BackToLobbyRequest -= InvokeBackToLobbyRequest;
            rcbView.Error -= InvokeError;
        }
        if (RaceController.RunnerController != null)
        {
            RaceController.RunnerController.RaceStarted -= OnRaceStarted;
        }
        base.OnDestroy();
    }
}
