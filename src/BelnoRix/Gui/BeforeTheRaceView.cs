/*
 * Shows a pre-race panel for one race: header details, a status countdown, the player's open bets
 * on that race with their total stake, and buttons to view the race or its info. Show stores the
 * race, bet type and loader flag. If Start has not run yet, Show defers, and Start replays the
 * stored arguments through UpdateView. UpdateView cancels pending coroutines and picks which
 * buttons, rows and loaders to show from the racecourse scene info, race status, bets and tutorial
 * state. It then starts the status-label coroutine and a next-frame coroutine that raises Shown
 * once per show cycle. Hide resets that cycle, and Close raises CloseClicked before hiding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Audio;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.Tables;
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
    public class BeforeTheRaceView : View
    {
        [SerializeField]
        UILabel totalStake = null;
        [SerializeField]
        UILabel raceDistance = null;
        [SerializeField]
        TimeoutView timeCounter = null;
        [SerializeField]
        UILabel stadiumName = null;
        [SerializeField]
        WeatherView weather = null;
        [SerializeField]
        GroundView ground = null;
        [SerializeField]
        FlagView flag = null;
        [SerializeField]
        EventButton viewHorsesButton = null;
        [SerializeField]
        EventButton viewRaceButton = null;
        [SerializeField]
        ProgressIndicator loadingIndicator = null;
        [SerializeField]
        GameObject content = null;
        [SerializeField]
        GameObject showOnAny = null;
        [SerializeField]
        UIGrid buttonGrid = null;
        [SerializeField]
        EventButton raceInfoButton = null;
        [SerializeField]
        LiveCommentaryView liveCommentaryView = null;
        [SerializeField]
        UILabel runnerHeaderLabel = null;
        [SerializeField]
        DiscoverGameLoader discoverGameLoader = null;

        /// <summary>
        /// Competitor rows used in order: ShowBetsTable fills the first N slots and hides the rest,
        /// so the list length caps how many bets can appear.
        /// </summary>
        [SerializeField]
        List<CompetitorViewCommon> competitorBetViewPool = new List<CompetitorViewCommon>();
        /// <summary>
        /// Status templates assigned to timeCounter.TimeOutTemplate by ShowAboutToStartLabel, one
        /// per race phase.
        /// </summary>
        [SerializeField]
        string aboutToStartText = "About to start";
        [SerializeField]
        string liveText = "Live";
        [SerializeField]
        string inPlayText = "In-Play";
        [SerializeField]
        string finishedText = "Finished";
        [SerializeField]
        string canceledText = "Canceled";
        [SerializeField]
        string awaitingResultText = "Race pending";

        /// <summary>
        /// Objects shown only when there are bets and competitor data is loaded; they are hidden
        /// whenever the loading indicator is shown.
        /// </summary>
        [SerializeField]
        List<GameObject> showOnLoaded = new List<GameObject>();
        /// <summary>
        /// Maps a sport event type to the runner column header; Find takes the first match, and no
        /// match leaves the header empty.
        /// </summary>
        [SerializeField]
        List<HeadersMapping> headersList = new List<HeadersMapping>();

        /// <summary>
        /// Last arguments passed to Show, kept so Start and DelayedUpdateView can rebuild the view
        /// without being called again.
        /// </summary>
        IRaceInfo raceInfo = null;
        bool showLoader = false;
        /// <summary>
        /// Set when Show arrives before Start; Start then runs the deferred UpdateView once.
        /// </summary>
        bool showOnStart = false;
        bool initialized = false;

        RaceView2.RaceInfoPopup raceInfoPopup = new RaceView2.RaceInfoPopup();

        /// <summary>
        /// True from the first Show until Hide, so the discover banner is only considered on the
        /// first Show of a cycle.
        /// </summary>
        bool wasShown = false;
        BetType betType = BetType.Undefined;

        /// <summary>
        /// Handles kept so StopCoroutines can cancel them before a rebuild or on Hide.
        /// </summary>
        Coroutine ShowAboutToStartLabelCoroutine = null;
        Coroutine DelayedEmitUpdatedCoroutine = null;
        Coroutine DelayedUpdateViewCoroutine = null;

        RacecourseContextTable racecourseContextTable = null;
        RacecourseDataTable racecourseDataTable = null;

        public event Action CloseClicked;
        public event Action ViewRaceClicked;
        public event Action Shown;
        /// <summary>
        /// Whether Shown has been raised for the current cycle; cleared by Hide so the next cycle
        /// raises it again.
        /// </summary>
        bool wasShownEmmited;

        [Inject]
        public IHPTablesManager Tables { get; set; }
        [Inject]
        public GameSettings GameSettings { get; set; }
        [Inject]
        public LoadRaceInfoSignal LoadRaceInfoSignal { get; set; }
        [Inject]
        public IMiscData MiscData { get; set; }
        [Inject]
        public Constants Constants { get; set; }
        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }
        [Inject]
        public ShowToastSignal ShowToastSignal { get; set; }
        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; set; }

        /// <summary>
        /// Seconds ShowDiscoverBingoBanner waits before showing the loader.
        /// </summary>
        const int DelayBeforeDiscoverBingoBanner = 5;

        /// <summary>
        /// Label texts captured in Awake and restored when there is no race or no stake to show.
        /// </summary>
        string defaultTotalStake;
        string defaultRaceDistance;
        string defaultStadiumName;
        #region Unity Handlers

        /// <summary>
        /// Validates the serialized references with warnings, hides the commentary, content and
        /// buttons until UpdateView decides on them, and subscribes the button handlers. Both view
        /// buttons route to ViewRace. The default distance is empty rather than the label's
        /// design-time text.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (this.Check("liveCommentaryView", liveCommentaryView != null, LogType.Warning))
                liveCommentaryView.Hide();
            
            this.Check("timeCounter", timeCounter != null, LogType.Warning);
            this.Check("totalStake", totalStake != null, LogType.Warning);
            this.Check("raceDistance", raceDistance != null, LogType.Warning);
            this.Check("stadiumName", stadiumName != null, LogType.Warning);
            this.Check("raceDistance", raceDistance != null, LogType.Warning);
            this.Check("weather", weather != null, LogType.Warning);
            this.Check("ground", ground != null, LogType.Warning);
            this.Check("flag", flag != null, LogType.Warning);
            this.Check("buttonGrid", buttonGrid != null, LogType.Warning);
            this.Check("runnerHeaderLabel", runnerHeaderLabel != null, LogType.Warning);

            this.Check("discoverBingoLoader", discoverGameLoader != null, LogType.Warning);

            if (this.Check("viewRaceButton", viewRaceButton != null, LogType.Warning))
            {
                viewRaceButton.Clicked += ViewRace;
                GameObjectHelper.SetActive(viewRaceButton, false);
            }

            if (this.Check("viewHorsesButton", viewHorsesButton != null, LogType.Warning))
            {
                viewHorsesButton.Clicked += ViewRace;
                GameObjectHelper.SetActive(viewHorsesButton, false);
            }

            this.Check("loadingIndicator", loadingIndicator != null, LogType.Warning);

            if (this.Check("content", content != null, LogType.Warning))
                content.SetActive(false);

            if (this.Check("raceInfoButton", raceInfoButton != null, LogType.Warning))
            {
                raceInfoButton.Clicked += OnRaceInfoButtonClicked;
                GameObjectHelper.SetActive(raceInfoButton, false);
            }

            defaultTotalStake = totalStake != null ? totalStake.text : string.Empty;
            defaultRaceDistance = string.Empty;
            defaultStadiumName = stadiumName != null ? stadiumName.text : string.Empty;
        }

        /// <summary>
        /// The popup needs the event key, an anchor transform and the load signal, so clicks do
        /// nothing until a race has been passed to Show.
        /// </summary>
        private void OnRaceInfoButtonClicked()
        {
            if (raceInfoPopup != null && raceInfoButton != null && raceInfo != null)
                raceInfoPopup.Show(raceInfo.EventKey, raceInfoButton.transform, LoadRaceInfoSignal);
        }

        /// <summary>
        /// Removes the same handlers that Awake added, for each button that exists.
        /// </summary>
        protected override void OnDestroy()
        {
            if (viewRaceButton != null)
                viewRaceButton.Clicked -= ViewRace;

            if (viewHorsesButton != null)
                viewHorsesButton.Clicked -= ViewRace;

            if (raceInfoButton != null)
                raceInfoButton.Clicked -= OnRaceInfoButtonClicked;

            base.OnDestroy();
        }

        /// <summary>
        /// Ignored while this GameObject is itself inactive. Commentary is hidden for the first
        /// race or when a loader is requested, so the previous race's commentary does not stay on
        /// screen. The state is stored before the init check so Start can replay it. The banner
        /// coroutine is only started for the first non-bingo Show with NoOdds or Waiting status; it
        /// is not tracked by a handle, so StopCoroutines does not cancel it.
        /// </summary>
        public void Show(IRaceInfo raceInfo, BetType betType, bool showLoader)
        {
            if (!gameObject.activeSelf)
                return;

            if (this.raceInfo == null || showLoader)
            {
                if (liveCommentaryView != null)
                    liveCommentaryView.Hide();
            }

            this.raceInfo = raceInfo;
            this.betType = betType;
            this.showLoader = showLoader;

            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            UpdateView(raceInfo, betType, showLoader);

            if (!wasShown && betType != BetType.Bingo && raceInfo != null)
            {
                if (raceInfo.RaceStatus == RaceStatus.NoOdds || raceInfo.RaceStatus == RaceStatus.Waiting)
                {
                    StartCoroutine(ShowDiscoverBingoBanner());
                }
            }

            wasShown = true;
        }

        /// <summary>
        /// Marks the view ready and replays a Show that came too early, using the stored fields.
        /// The discover banner is not started on this replay path.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            initialized = true;
            if (showOnStart)
            {
                showOnStart = false;
                UpdateView(raceInfo, betType, showLoader);
            }
        }

        IEnumerator ShowDiscoverBingoBanner()
        {
            yield return new WaitForSeconds(DelayBeforeDiscoverBingoBanner);
            if (discoverGameLoader != null)
                discoverGameLoader.Show();
        }

        /// <summary>
        /// Rebuilds the whole panel from one race. A null race gives the default header, no bets,
        /// no rows and a loader for SportEventType.Undefined.
        /// </summary>
        void UpdateView(IRaceInfo raceInfo, BetType betType, bool showLoader)
        {
            // Stopping first keeps a countdown or emit started for an earlier race from
            // overwriting the labels for this one.
            StopCoroutines();
            GameObjectHelper.SetActive(content, true);

            if (showOnAny != null)
                showOnAny.SetActive(false);

            if (racecourseDataTable == null)
                racecourseDataTable = Tables.GetTable<RacecourseDataTable>();

            if (racecourseContextTable == null)
                racecourseContextTable = Tables.GetTable<RacecourseContextTable>();

            // Falls back to the default scene info; if both are null, flyover and parade ring
            // count as disabled.
            var racecourseSceneInfo = RacecourseContextsManager.GetRacecourseSceneInfo(raceInfo);

            if(racecourseSceneInfo == null)
                racecourseSceneInfo = RacecourseContextsManager.GetDefaultRacecourseSceneInfo(raceInfo);

            var hasFlyover = racecourseSceneInfo != null && racecourseSceneInfo.IsFlyoverEnadled;            
            var hasParadering = racecourseSceneInfo != null &&  racecourseSceneInfo.IsParadeRingEnadled;

            float estimatedFlyoverEndTime = 0f;
            
            // Live odds need a parade ring and a race that is NoOdds, Waiting or Started, or a
            // running tutorial.
            bool showLiveOdds = hasParadering && estimatedFlyoverEndTime <= 0f
                   && (raceInfo != null) && (
                        raceInfo.RaceStatus == RaceStatus.NoOdds ||
                        raceInfo.RaceStatus == RaceStatus.Waiting ||
                        raceInfo.RaceStatus == RaceStatus.Started ||
                        Tutorial.SimpleTutorialController.isStarted);


            // The player's bets on this race for this bet type, excluding closed ones; for
            // example, three bets with one Closed gives two. Null when there are no tables or no
            // race.
            var currentBets = Tables != null && raceInfo != null ?
                Tables.GetRecords<BetRecord.Info>()
                .Where(b => b.IsPlacedOnRace(raceInfo.EventKey, betType) && b.BetStatus != BetStatus.Closed)
                .ToList() : null;

            // Started races from providers listed in LiveOddsProviderIds suppress the view-race
            // button.
            bool isLiveOddsPageOnly = raceInfo != null &&
               raceInfo.RaceStatus == RaceStatus.Started &&
               BelnoRix.Constants.LiveOddsProviderIds.Contains(raceInfo.EventKey.ProviderId);

            var canBecomeBettor = (showLiveOdds || hasFlyover) && Tutorial.SimpleTutorialController.isStarted;

            // The race button needs the tutorial running; the horses button needs it not running
            // and requires !showRace, so the two are never both on. Example: tutorial running,
            // flyover enabled, status Waiting, provider not listed gives showRace true and
            // showHorses false.
            var showRace = !isLiveOddsPageOnly && canBecomeBettor && Tutorial.SimpleTutorialController.isStarted;

            var showHorses = !showRace && currentBets != null && currentBets.Any()
                && (showLiveOdds || hasFlyover) && !Tutorial.SimpleTutorialController.isStarted;

            ShowHeader(raceInfo);
            ShowAboutToStartLabelCoroutine = StartCoroutine(ShowAboutToStartLabel(raceInfo, Constants.AboutToStartDuration));

            // The emit coroutine is only queued until Shown has been raised once in this cycle.
            if (!wasShownEmmited && content != null)
            {
                DelayedEmitUpdatedCoroutine = StartCoroutine(DelayedEmitUpdated());
            }

            GameObjectHelper.SetActive(raceInfoButton, raceInfo != null && raceInfo.HasInfo);
            GameObjectHelper.SetActive(viewHorsesButton, showHorses);
            GameObjectHelper.SetActive(viewRaceButton, showRace);

            // Commentary is offered only before the start (NoOdds or Waiting), with the audio
            // listener initialized and a stream id present; every other case hides it.
            if (liveCommentaryView != null)
            {
                if (AudioStreamListener.Initialized && raceInfo != null && !string.IsNullOrEmpty(raceInfo.StreamUrlId))
                {
                    if (raceInfo.RaceStatus == RaceStatus.NoOdds || raceInfo.RaceStatus == RaceStatus.Waiting)
                        liveCommentaryView.Show(raceInfo, false);
                    else
                        liveCommentaryView.Hide();
                }
                else
                {
                    liveCommentaryView.Hide();
                }
            }

            var curHeaderMapping = raceInfo != null ? headersList.Find(h => h.SportEventType == raceInfo.SportEventType) : null;
            NGUIHelper.SetLabel(runnerHeaderLabel, curHeaderMapping != null ? curHeaderMapping.Runner : string.Empty);

            // Repositioned after the buttons are toggled, so the layout matches which ones are
            // visible.
            if (buttonGrid != null)
                buttonGrid.Reposition();

            float delay = 0f;
            if (hasParadering && estimatedFlyoverEndTime > 0f)
                delay = estimatedFlyoverEndTime;

            if (delay > 0f)
            {
                DelayedEmitUpdatedCoroutine = StartCoroutine(DelayedUpdateView(delay));
            }

            // With bets present, the loader stays up while showLoader is set or the competitor
            // data is missing (no keys, or none found in Tables); otherwise the loaded content is
            // shown.
            if (raceInfo != null && currentBets != null && currentBets.Any())
            {
                if (loadingIndicator != null)
                {
                    if (showLoader || raceInfo.CompetitorKeys == null || !raceInfo.CompetitorKeys.Any() ||
                        raceInfo.CompetitorKeys.All(c => Tables.GetRecord<ICompetitorInfo>(c) == null))
                    {
                        loadingIndicator.Show(raceInfo.SportEventType);
                        foreach (var item in showOnLoaded)
                            GameObjectHelper.SetActive(item, false);
                    }
                    else
                    {
                        loadingIndicator.Hide();
                        foreach (var item in showOnLoaded)
                            GameObjectHelper.SetActive(item, true);
                    }
                }

                if (showOnAny != null)
                    showOnAny.SetActive(true);

                // With showLoader set, passing null hides every row, while the total stake still
                // shows the real sum.
                ShowBetsTable(showLoader ? null : currentBets, showLoader);
                ShowTotalStake(currentBets);
            }
            else
            {
                // Without bets, rows and stake fall back to their defaults and the loader is shown
                // for the race's sport type.
                ShowBetsTable(null, false);
                ShowTotalStake(null);

                if (loadingIndicator != null)
                    loadingIndicator.Show(raceInfo != null ? raceInfo.SportEventType : SportEventType.Undefined);
                foreach (var item in showOnLoaded)
                    GameObjectHelper.SetActive(item, false);

                if (showOnAny != null)
                    showOnAny.SetActive(false);
            }
        }

        /// <summary>
        /// For Waiting or Started races, counts down to the start, then shows the about-to-start
        /// text until aboutToStartDuration seconds after the start, then the pending text. Example:
        /// start in 30 s and a duration of 60 gives 30 s of countdown, 60 s of about-to-start, then
        /// pending; a race that started 20 s ago skips the countdown and shows about-to-start for
        /// 40 s. Other statuses show a fixed text from now, and InPlayRndBetAllowed is checked
        /// before Live, Finished and Cancelled.
        /// </summary>
        IEnumerator ShowAboutToStartLabel(IRaceInfo raceInfo, int aboutToStartDuration)
        {
            if (timeCounter != null && raceInfo != null)
            {
                var delay = (float)(raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds;
                if (raceInfo.RaceStatus == RaceStatus.Waiting || raceInfo.RaceStatus == RaceStatus.Started)
                {
                    if (delay > 0f)
                    {
                        timeCounter.Show(raceInfo.StartTime);
                        yield return new WaitForSeconds(delay);
                    }

                    // Recomputed from the current time after the wait, so time spent in the
                    // countdown is not counted twice.
                    var duration = aboutToStartDuration - (float)(DateTimeProvider.UtcNow - raceInfo.StartTime).TotalSeconds;
                    if (duration > 0f)
                    {
                        timeCounter.TimeOutTemplate = aboutToStartText;
                        timeCounter.Show(raceInfo.StartTime);
                        yield return new WaitForSeconds(duration);
                    }

                    timeCounter.TimeOutTemplate = awaitingResultText;
                    timeCounter.Show(raceInfo.StartTime);
                }
                else if (raceInfo.InPlayRndBetAllowed)
                {
                    timeCounter.TimeOutTemplate = inPlayText;
                    timeCounter.Show(DateTimeProvider.UtcNow);
                }
                else if (raceInfo.RaceStatus == RaceStatus.Live)
                {
                    timeCounter.TimeOutTemplate = liveText;
                    timeCounter.Show(DateTimeProvider.UtcNow);
                }
                else if (raceInfo.RaceStatus == RaceStatus.Finished)
                {
                    timeCounter.TimeOutTemplate = finishedText;
                    timeCounter.Show(DateTimeProvider.UtcNow);
                }
                else if (raceInfo.RaceStatus == RaceStatus.Cancelled)
                {
                    timeCounter.TimeOutTemplate = canceledText;
                    timeCounter.Show(DateTimeProvider.UtcNow);
                }
                else
                {
                    timeCounter.Hide();
                }
            }
        }

        /// <summary>
        /// Distance is shown only when positive, formatted for the metric setting, with the
        /// greyhound flag passed along. A null race gives the default labels, country "-1" and id
        /// -1. Ground and weather update only when they are active and enabled.
        /// </summary>
        void ShowHeader(IRaceInfo raceInfo)
        {
            NGUIHelper.SetLabel(raceDistance, raceInfo != null && raceInfo.Distance > 0 ? MetricsHelper.GetMetrics(raceInfo.Distance, GameSettings.GameMetricSystemType, raceInfo != null && raceInfo.SportEventType == SportEventType.Greyhounds) : defaultRaceDistance);
            NGUIHelper.SetLabel(stadiumName, raceInfo != null ? raceInfo.NameTimed : defaultStadiumName);

            if (flag != null)
                flag.Show(raceInfo != null ? raceInfo.CountryId : (-1).ToString());

            if (ground != null && ground.isActiveAndEnabled)
                ground.Show(raceInfo != null ? raceInfo.GroundTypeId : -1);

            if (weather != null && weather.isActiveAndEnabled)
                weather.Show(raceInfo != null ? raceInfo.WeatherId : -1);
        }

        /// <summary>
        /// Reads the raceInfo field rather than a parameter, so the field and its CompetitorKeys
        /// must be set whenever bets is non-null. Rows = min(runners, bets, pool size); for
        /// example, 6 runners among 8 competitors, 2 bets and 5 slots give 2 rows, and slots 2–4
        /// are hidden.
        /// </summary>
        void ShowBetsTable(IEnumerable<BetRecord.Info> bets, bool showLoader)
        {
            var resultCount = 0;
            if (bets != null)
            {
                var runnerCount = 0;
                foreach (var competitorKey in raceInfo.CompetitorKeys)
                {
                    var competitor = Tables.GetRecord<ICompetitorInfo>(competitorKey);
                    if (competitor != null && competitor.Status == CompetitorStatus.Runner)
                        runnerCount++;
                }

                resultCount = Mathf.Min(runnerCount, bets.Count());
                resultCount = Mathf.Min(resultCount, competitorBetViewPool.Count());
                for (int i = 0; i < resultCount; i++)
                {
                    var bet = bets.ElementAt(i);
                    var competitor = Tables.GetRecord<ICompetitorInfo>(bet.CompetitorKey);
                    if (competitorBetViewPool[i] != null)
                    {
                        // The last argument is true only for a bet that is not Cancelled on a race
                        // that is neither Finished nor Cancelled.
                        competitorBetViewPool[i].Show(competitor, runnerCount, bet.Amount, bet.WinMultiplier, false,
                            bet.BetStatus != BetStatus.Cancelled && raceInfo.RaceStatus != RaceStatus.Finished && raceInfo.RaceStatus != RaceStatus.Cancelled);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("BeforeTheRaceView failed to get competitorBetViewPool '{0}'", i));
                    }
                }

                // Hides showOnAny when no row can be shown, for example when no competitor has
                // runner status.
                if (resultCount <= 0 && showOnAny != null)
                {
                    showOnAny.SetActive(false);
                }
            }

            // Starts from resultCount, so a null bets argument hides every slot.
            for (int i = resultCount; i < competitorBetViewPool.Count; i++)
            {
                if (competitorBetViewPool[i] != null)
                {
                    competitorBetViewPool[i].Hide();
                }
                else
                {
                    Debug.LogWarning(string.Format("BeforeTheRaceView failed to get competitorBetViewPool '{0}'", i));
                }
            }
        }

        /// <summary>
        /// Sums Amount into a long; for example, 100 and 250 show "350". A total of zero or less
        /// shows the default text.
        /// </summary>
        void ShowTotalStake(IEnumerable<BetRecord.Info> bets)
        {
            long total = 0;
            if (bets != null)
            {
                foreach (var item in bets)
                {
                    total += item.Amount;
                }
            }

            NGUIHelper.SetLabel(totalStake, total > 0 ? total.ToString() : defaultTotalStake);
        }

        /// <summary>
        /// Waits until the end of the frame so the content's activation has taken effect, then
        /// re-checks both conditions. The flag is set before sending, so Shown is raised at most
        /// once per cycle. Any open InfoPopupView is hidden first.
        /// </summary>
        IEnumerator DelayedEmitUpdated()
        {
            yield return new WaitForEndOfFrame();
            if (!wasShownEmmited && content.activeSelf)
            {
                if (!wasShownEmmited && InfoPopupView.Initialized)
                    InfoPopupView.Instance.Hide();

                wasShownEmmited = true;
                EventSender.SendEvent(Shown);
            }
        }

        /// <summary>
        /// Rebuilds from the stored fields rather than captured arguments, so it reflects the
        /// latest Show.
        /// </summary>
        IEnumerator DelayedUpdateView(float delay)
        {
            yield return new WaitForSeconds(delay);
            UpdateView(raceInfo, betType, showLoader);
        }

        #endregion

        #region Buttons Handlers
        /// <summary>
        /// Shared click handler for both the view-race and view-horses buttons.
        /// </summary>
        public void ViewRace()
        {
            EventSender.SendEvent(ViewRaceClicked);
        }
        #endregion

        /// <summary>
        /// Cancels only the three tracked coroutines and clears their handles so later calls do not
        /// stop them twice.
        /// </summary>
        void StopCoroutines()
        {
            if (DelayedUpdateViewCoroutine != null)
            {
                StopCoroutine(DelayedUpdateViewCoroutine);
                DelayedUpdateViewCoroutine = null;
            }

            if (ShowAboutToStartLabelCoroutine != null)
            {
                StopCoroutine(ShowAboutToStartLabelCoroutine);
                ShowAboutToStartLabelCoroutine = null;
            }

            if (DelayedEmitUpdatedCoroutine != null)
            {
                StopCoroutine(DelayedEmitUpdatedCoroutine);
                DelayedEmitUpdatedCoroutine = null;
            }
        }

        /// <summary>
        /// Resets the cycle so the next Show counts as the first: Shown is raised again and the
        /// banner becomes eligible again.
        /// </summary>
        public void Hide()
        {
            wasShownEmmited = false;

            if (liveCommentaryView != null)
                liveCommentaryView.Hide();

            if (content != null)
                content.SetActive(false);

            raceInfoPopup.Hide();
            raceInfo = null;
            betType = BetType.Undefined;
            showLoader = false;
            wasShown = false;
            StopCoroutines();
        }

        /// <summary>
        /// CloseClicked is raised while raceInfo is still set, before Hide clears it.
        /// </summary>
        public void Close()
        {
            EventSender.SendEvent(CloseClicked);
            Hide();
        }

        /// <summary>
        /// Serializable so the header mappings can be set in the inspector.
        /// </summary>
        [Serializable]
        class HeadersMapping
        {
            [SerializeField]
            SportEventType sportEventType;
            [SerializeField]
            string runner = null;
            public SportEventType SportEventType { get { return sportEventType; } }
            public string Runner { get { return runner; } }
        }
    }
}
