/*
 * Lists upcoming races in one of two grid views, a table or an icon layout, and rebuilds the list
 * from the race and bet tables on each update. Awake starts a coroutine that pre-builds table grid
 * cells in batches, one batch per frame. Until that coroutine ends, ShowRaceList shows an empty
 * list, and the coroutine's last step triggers the first real draw. ShowRaceList keeps the races
 * that pass IsRaceEnabled, puts races with open lobby bets first, then highlighted races, then the
 * rest, and caps the count at maxRaceCount. DispatchUpdateDataSignal requests fresh data, and its
 * first success marks the view initialized, which together with a non-empty list gates the Updated
 * event.
 */
using BelnoRix.Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Helpers;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Network;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class UpcomingRacesView : GameViewBase
    {
        /// <summary>
        /// Caps both the number of cells pre-built in Awake and the number of races listed. Zero or
        /// less removes the list cap in ShowRaceList but also leaves the pre-build loop with
        /// nothing to do.
        /// </summary>
        [SerializeField]
        private int maxRaceCount = 100;
        [SerializeField]
        private RaceGridView tableView;
        [SerializeField]
        private RaceGridView iconView;
        [SerializeField]
        private GameObject collectAllCoinsObj;

        [SerializeField]
        private MonoCommand notLoggedInLikeCommand;

        /// <summary>
        /// Lower bound for cells to pre-build before the maxRaceCount cap is applied; with the
        /// default cap of 100, the cap wins.
        /// </summary>
        private int initRaceCount = 350;

        /// <summary>
        /// Raised after a redraw that lists at least one race, but only once data has loaded since
        /// the view was last freed.
        /// </summary>
        public event Action Updated;

        /// <summary>
        /// Set by the first successful data request while the view is active and cleared by Free;
        /// gates IsInitialized and the Updated event.
        /// </summary>
        private bool wasDataUpdated;
        private RaceGridView currentGridView;
        /// <summary>
        /// First race of the most recently built list, taken before the maxRaceCount cap; read by
        /// GetFirstRaceView.
        /// </summary>
        private IRaceInfo firstRaceInfo;

        /// <summary>
        /// Real-time seconds of the last missing-scene check; with the 300-second interval, the
        /// debug warning runs at most once every five minutes.
        /// </summary>
        private float lastMissedRacecoursesCheckTime;
        private const int MissedRacecoursesCheckInterval = 300;
        /// <summary>
        /// Static, so racecourse names already reported are shared by every instance and each name
        /// is warned about only once.
        /// </summary>
        private static List<string> racecoursesWithNoInfo = null;

        /// <summary>
        /// One-shot callback from ShowAndResetView, sent and cleared at the end of the next
        /// ShowRaceList.
        /// </summary>
        private Action onUpdated;
        private IEnumerator initRaceGridViewCoroutine;
        /// <summary>
        /// False until pre-building ends or Hide stops it; while false, ShowRaceList shows an empty
        /// list.
        /// </summary>
        private bool isRaceGridViewInitiazied;
        private RaceComparer raceComparer = new RaceComparer();

        [Inject]
        public UpdateRacesSignal UpdateRacesSignal { get; set; }

        [Inject]
        public CloseBetsSignal CloseBetsSignal { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        [Inject]
        public GameSettings GameSettings { get; set; }

        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; set; }

        [Inject]
        public IAssetBundlesPreloader AssetBundlesPreloader { get; set; }

        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }

        [Inject]
        public IPlayer Player { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Only the table view gets its cells pre-built; both views start hidden and report
            // selections to the same OnRaceSelected handler.
            if (this.Check("tableView", tableView))
            {
                initRaceGridViewCoroutine = InitRaceGridView(tableView, initRaceCount, 30);
                StartCoroutine(initRaceGridViewCoroutine);
                tableView.Hide();
                tableView.RaceSelected += OnRaceSelected;
            }

            if (this.Check("iconView", iconView))
            {
                iconView.Hide();
                iconView.RaceSelected += OnRaceSelected;
            }

            this.Check("notLoggedInLikeCommand", notLoggedInLikeCommand != null);

            // The table view is the default layout and the icon view the fallback; with neither,
            // currentGridView stays null.
            if (tableView != null)
            {
                currentGridView = tableView;
            }
            else if (iconView != null)
            {
                currentGridView = iconView;
            }
            else
            {
                currentGridView = null;
            }
        }

        private IEnumerator InitRaceGridView(RaceGridView raceGridView, int viewCount, int perFrame)
        {
            // Falls back to the shared TablesManager instance when Tables is not yet set.
            if (Tables == null)
                Tables = TablesManager.Instance;

            var count = Mathf.Max(
                viewCount,
                Tables.GetRecords<IRaceInfo>(SportEventType.HorseRacing).Count() +
                Tables.GetRecords<IRaceInfo>(SportEventType.Greyhounds).Count() +
                Tables.GetRecords<IRaceInfo>(SportEventType.Trotting).Count()) +
                Tables.GetRecords<IRaceInfo>(SportEventType.Jumping).Count();

            // The target is clamped to maxRaceCount, so with the default of 100 the loop aims for
            // 100 cells whatever the table sizes.
            count = Mathf.Min(count, maxRaceCount);

            // During the tutorial, no cells are pre-built and the grid is marked ready at once.
            if (!SimpleTutorialController.isStarted)
            {
                // Grows the grid by perFrame cells each frame and stops early once the grid is
                // showing. With a count of 100 and perFrame of 30, it calls Init with 30, 60, 90
                // and 120 over four frames.
                for (int i = 0; i < count && !raceGridView.IsShowing; )
                {
                    i += perFrame;
                    raceGridView.Init(i);
                    yield return null;
                }
            }

            // Marking the grid ready before UpdateView lets this first draw list races instead of
            // the empty placeholder.
            isRaceGridViewInitiazied = true;
            UpdateView();
        }

        protected override void OnDestroy()
        {
            // Removes the selection handlers added in Awake.
            if (tableView != null)
            {
                tableView.RaceSelected -= OnRaceSelected;
            }

            if (iconView != null)
            {
                iconView.RaceSelected -= OnRaceSelected;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Forwards to the current grid; reads false and ignores writes when there is none.
        /// </summary>
        public bool IsRepositionEnabled
        {
            get { return currentGridView != null && currentGridView.IsRepositionEnabled; }
            set
            {
                if (currentGridView != null)
                {
                    currentGridView.IsRepositionEnabled = value;
                }
            }
        }

        /// <summary>
        /// Lobby-bet form of the static check below.
        /// </summary>
        public bool IsRaceEnabled(IRaceInfo r, IEnumerable<BetRecord.Info> bets, RacecourseContextsManager racecourseContextsManager, IDateTimeProvider dateTimeProvider, Constants constants)
        {
            return IsRaceEnabled(r, BetType.Lobby, bets, racecourseContextsManager, dateTimeProvider, constants);
        }

        /// <summary>
        /// Decides whether a race may be listed; the tutorial accepts every race, and any null
        /// argument rejects it.
        /// </summary>
        public static bool IsRaceEnabled(IRaceInfo r, BetType betType, IEnumerable<BetRecord.Info> bets, RacecourseContextsManager racecourseContextsManager, IDateTimeProvider dateTimeProvider, Constants constants)
        {
            if (SimpleTutorialController.isStarted)
                return true;

            if (r == null || bets == null || racecourseContextsManager == null || dateTimeProvider == null || constants == null)
                return false;

            // A race passes when it is Waiting and either starts in the future or comes from a
            // live-betting provider, or has a non-closed bet of this type placed on it, or allows
            // in-play random bets and is horse racing, trotting or jumping. Outside debug builds,
            // a horse race also needs racecourse scene info, while the other three sports skip
            // that rule. Example: a Waiting horse race five minutes from its start at a course
            // without scene info is rejected in a release build, whereas the same greyhound race
            // is accepted.
            return (r.RaceStatus == RaceStatus.Waiting && (r.StartTime > dateTimeProvider.UtcNow || constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId)) ||
                (bets.Any(b => b.IsPlacedOnRace(r.EventKey, betType) && (b.BetStatus != BetStatus.Closed)) ||
                (r.InPlayRndBetAllowed && (r.SportEventType == SportEventType.HorseRacing || r.SportEventType == SportEventType.Trotting || r.SportEventType == SportEventType.Jumping)))) &&
                (DebugManager.IsDebugBuild || (racecourseContextsManager.ContainsRacecourseSceneInfo(r)) || r.SportEventType == SportEventType.Greyhounds || r.SportEventType == SportEventType.Trotting || r.SportEventType == SportEventType.Jumping);
        }

        /// <summary>
        /// Counts distinct events rather than bets among closable lobby bets. With two won bets on
        /// race A and one lost bet on race B, won is 1 and done is 2, and both are formatted into
        /// winsTemplate. Returns null when no player or tables are given or the current player is a
        /// guest.
        /// </summary>
        public override string GetWins(IPlayer player, IHPTablesManager tables)
        {
            string wins = null;

            if (player != null && Player.PlayerStatus != PlayerStatus.Guest && tables != null)
            {
                var bets = tables.GetRecords<BetRecord.Info>().Where(b => b.BetType == BetType.Lobby);

                var gamesWON = bets
                    .Where(b => b.BetStatus == BetStatus.Won && IsBetClosable(b))
                    .GroupBy(bet => bet.EventKey)
                    .Count();

                var gamesDONE = bets
                    .Where(b => (b.BetStatus == BetStatus.Lost || b.BetStatus == BetStatus.Won) && IsBetClosable(b))
                    .GroupBy(bet => bet.EventKey)
                    .Count();

                wins = string.Format(winsTemplate, gamesWON, gamesDONE);
            }

            return wins;
        }

        public void SwitchView()
        {
            // Switching needs both layouts; with only one, nothing changes.
            if (tableView == null || iconView == null)
                return;

            currentGridView.Hide();

            if (currentGridView == tableView)
            {
                currentGridView = iconView;
            }
            else
            {
                currentGridView = tableView;
            }

            // Requests fresh, abortable data and redraws right away from the current tables in the
            // new layout.
            DispatchUpdateDataSignal(null, null, true);
            UpdateView();
        }

        /// <summary>
        /// Resets to the table layout, or the icon layout if there is no table, and stores
        /// onFinish, which fires at the end of the next ShowRaceList.
        /// </summary>
        public void ShowAndResetView(Action onFinish)
        {
            if (tableView != null)
            {
                currentGridView = tableView;
            }
            else
            {
                currentGridView = iconView;
            }

            this.onUpdated = onFinish;
            Show(0f);
        }

        public override void Hide()
        {
            // Stops pre-building grid cells so a hidden view does no more work; the grid is still
            // marked ready so later shows list races.
            StopCoroutine(ref initRaceGridViewCoroutine);
            isRaceGridViewInitiazied = true;

            if (tableView != null)
            {
                tableView.Hide();
            }

            if (iconView != null)
            {
                iconView.Hide();
            }

            base.Hide();
        }

        /// <summary>
        /// Closes every closable lobby bet in one dispatch, not just the won ones. Success redraws
        /// the view, errors are ignored, and a fresh data request follows. The coins button is
        /// hidden even when nothing was closed, though only when Tables is set.
        /// </summary>
        public void CollectAllCoins()
        {
            if (Tables != null)
            {
                var betsToClose = Tables.GetRecords<BetRecord.Info>()
                .Where(b => b.BetType == BetType.Lobby && IsBetClosable(b))
                .ToList();

                if (betsToClose.Any())
                {
                    this.CloseBetsSignal.Dispatch(BetType.Lobby, betsToClose, UpdateView, e => { });
                    DispatchUpdateDataSignal(null, null, false);
                }

                GameObjectHelper.SetActive(collectAllCoinsObj, false);
            }
        }

        public RaceView GetRaceView(ISportEventKey eventkey)
        {
            // Returns null when there is no grid or no key.
            if (currentGridView == null || eventkey == null)
                return null;

            return currentGridView.GetRaceView(eventkey);
        }

        /// <summary>
        /// Uses the first race of the last built list; without one, it warns and asks with a null
        /// key, which returns null.
        /// </summary>
        public RaceView GetFirstRaceView()
        {
            var eventKey = firstRaceInfo != null ? firstRaceInfo.EventKey : null;

            if (eventKey == null)
            {
                Debug.LogWarning("UpcomingRacesView failed to get first race");
            }

            return GetRaceView(eventKey);
        }

        public RaceView GetUnclipedRaceView()
        {
            return currentGridView.GetUnclipedRaceView();
        }

        public RaceGridView CurrentRaceGridView
        {
            get { return currentGridView; }
        }

        public override void Free(bool otherGameActivated)
        {
            // Clearing the flag makes the next successful data request count as the first load
            // again, and the Updated event waits for it.
            wasDataUpdated = false;
            base.Free(otherGameActivated);
        }

        protected override TableContainer.EventSender CreateEventSender()
        {
            // Watches IRaceInfo records and also BetTable changes, since the list order and the
            // coins button depend on bets.
            return Tables.CreateEventSender<IRaceInfo>().SubscribeTableChanged<BetTable>();
        }

        protected override void UpdateView()
        {
            // ShowRaceList is only called with false, so hideRunners never empties the list.
            ShowRaceList(false);
        }

        private void ShowRaceList(bool hideRunners)
        {
            if (Tables != null && currentGridView != null)
            {
                // Only lobby bets count, both for ordering and for the coins button.
                var bets = Tables.GetRecords<BetRecord.Info>().Where(b => b.BetType == BetType.Lobby);

                // While cells are still being pre-built, the grid gets an empty list.
                if (hideRunners || !isRaceGridViewInitiazied)
                {
                    currentGridView.Show(new List<IRaceInfo>());
                }
                else
                {
                    var horseRaces = Tables.GetRecords<IRaceInfo>(SportEventType.HorseRacing)
                    .Where(hr => IsRaceEnabled(hr, bets, RacecourseContextsManager, DateTimeProvider, Constants));

                    //show warning, in case racecourses have no corresponding scene
                    if (DebugManager.IsDebugMode && Time.realtimeSinceStartup - lastMissedRacecoursesCheckTime > MissedRacecoursesCheckInterval)
                    {
                        if (racecoursesWithNoInfo == null)
                        {
                            racecoursesWithNoInfo = new List<string>();
                        }

                        List<string> racecoursesWithNoInfoAllCategories = null;

                        // horseRaces is a lazy query, so each enumeration here reruns the
                        // IsRaceEnabled filter.
                        foreach (var race in horseRaces)
                        {
                            if (!RacecourseContextsManager.ContainsRacecourseSceneInfo(race) &&
                                race != null &&
                                !racecoursesWithNoInfo.Contains(race.Name))
                            {
                                if (racecoursesWithNoInfoAllCategories == null)
                                    racecoursesWithNoInfoAllCategories = new List<string>(horseRaces.Count());

                                racecoursesWithNoInfo.Add(race.Name);
                                racecoursesWithNoInfoAllCategories.Add(string.Format("'{0}'", race.Name));
                            }
                        }

                        if (racecoursesWithNoInfoAllCategories != null && racecoursesWithNoInfoAllCategories.Any())
                        {
                            Debug.LogWarningFormat("Missing info for {0} racecourses: {1}", racecoursesWithNoInfoAllCategories.Count, string.Join(", ", racecoursesWithNoInfoAllCategories.ToArray()));
                        }

                        lastMissedRacecoursesCheckTime = Time.realtimeSinceStartup;
                    }

                    var dogRaces = Tables.GetRecords<IRaceInfo>(SportEventType.Greyhounds)
                    .Where(dr => IsRaceEnabled(dr, bets, RacecourseContextsManager, DateTimeProvider, Constants));

                    var trotRaces = Tables.GetRecords<IRaceInfo>(SportEventType.Trotting)
                        .Where(tr => IsRaceEnabled(tr, bets, RacecourseContextsManager, DateTimeProvider, Constants));
                    
                    var jumpRaces = Tables.GetRecords<IRaceInfo>(SportEventType.Jumping)
                        .Where(jr => IsRaceEnabled(jr, bets, RacecourseContextsManager, DateTimeProvider, Constants));

                    // Concat keeps the filters lazy; nothing is evaluated until highlighted is
                    // built below.
                    var races = horseRaces.Concat(dogRaces).Concat(trotRaces).Concat(jumpRaces);

                    var selectedRaces = new List<IRaceInfo>();
                    // Races with a non-closed lobby bet are gathered from the bets themselves, so
                    // they are listed even if IsRaceEnabled would drop them, and each is added
                    // once.
                    foreach (var bet in bets)
                    {
                        if (bet.BetStatus != BetStatus.Closed)
                        {
                            var race = Tables.GetRecord<IRaceInfo>(bet.EventKey);
                            if (race != null && !selectedRaces.Contains(race))
                                selectedRaces.Add(race);
                        }
                    }

                    // Removing them from the general list keeps each such race from appearing
                    // twice.
                    races = races.Except(selectedRaces);

                    var highlighted = races.Where(r => r.IsHighlighted).ToList();

                    races = races.Except(highlighted);
                    selectedRaces.Sort();
                    highlighted.Sort();
                    // Highlighted races are sorted, and the remaining races follow in RaceComparer
                    // order.
                    highlighted.AddRange(races.OrderBy((r) => r, raceComparer));

                    // During the tutorial, the preloader gets only the first highlighted race,
                    // otherwise null; in both cases it also gets the races with open bets.
                    if (AssetBundlesPreloader != null)
                        AssetBundlesPreloader.UpdateRaces(SimpleTutorialController.isStarted ? new IRaceInfo[] { highlighted.FirstOrDefault() } : null, selectedRaces);

                    // Reuses selectedRaces, so the final order is open-bet races, then highlighted
                    // races, then the rest.
                    var raceInfos = selectedRaces;
                    raceInfos.AddRange(highlighted);
                    firstRaceInfo = raceInfos.FirstOrDefault();

                    // Example: 130 listed races with the default cap of 100 keep the first 100, so
                    // open-bet and highlighted races are the last to be cut.
                    if (maxRaceCount > 0 && raceInfos.Count() > maxRaceCount)
                    {
                        raceInfos = raceInfos.Take(maxRaceCount).ToList();
                    }

                    // Finds the earliest start among Waiting or NoOdds races that are not from
                    // live-betting providers. DateTime.MinValue means there are none, and the
                    // result goes to ResetDelayedUpdateView.
                    var waitingRaces = raceInfos.Where(r => (r.RaceStatus == RaceStatus.Waiting || r.RaceStatus == RaceStatus.NoOdds) && !Constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId));
                    var firstStartTime = DateTime.MinValue;

                    foreach (var race in waitingRaces)
                    {
                        if (race.StartTime < firstStartTime || firstStartTime == DateTime.MinValue)
                            firstStartTime = race.StartTime;
                    }

                    ResetDelayedUpdateView(firstStartTime);

                    currentGridView.Show(raceInfos);

                    // The view counts as initialized only after data has loaded and at least one
                    // race is listed.
                    if (!IsInitialized && wasDataUpdated && raceInfos.Any())
                    {
                        IsInitialized = true;
                    }

                    if (wasDataUpdated && raceInfos.Any())
                    {
                        EventSender.SendEvent(Updated);
                    }
                }

                // The coins button shows while any won or cancelled lobby bet is closable, even
                // before the grid is ready.
                var showCoinsButton = bets.Any(b => (b.BetStatus == BetStatus.Won || b.BetStatus == BetStatus.Cancelled) && IsBetClosable(b));
                GameObjectHelper.SetActive(collectAllCoinsObj, showCoinsButton);
            }

            // The ShowAndResetView callback fires once here, even when there were no tables or
            // grid.
            EventSender.SendEvent(onUpdated);
            onUpdated = null;
        }

        protected override void DispatchUpdateDataSignal(Action onSuccess, Action<IHttpError> onError, bool abortable)
        {
            // Without an injected signal, no request is made and neither callback fires.
            if (UpdateRacesSignal != null)
            {
                UpdateRacesSignal.Dispatch(GameSettings.SportEventTypeFilter,
                    () =>
                    {
                        // Only the first success while active counts. When the grid is not ready
                        // yet, the coroutine's final UpdateView does the first draw and sets
                        // IsInitialized instead.
                        if (!wasDataUpdated && isActive)
                        {
                            wasDataUpdated = true;

                            if (!IsInitialized && isRaceGridViewInitiazied)
                            {
                                IsInitialized = true;

                                // Redraws only if the object is active in the hierarchy.
                                if (this.gameObject.activeInHierarchy)
                                {
                                    UpdateView();
                                }
                            }
                        }

                        // onSuccess and onError are forwarded through EventSender after the local
                        // bookkeeping.
                        EventSender.SendEvent(onSuccess);
                    },
                    e =>
                    {
                        EventSender.SendEvent(onError, e);
                    },
                    abortable);
            }
        }

        private void TrackLike()
        {
            // Needs both analytics and a player; otherwise nothing is tracked.
            if (AnalyticsManager == null || Player == null)
                return;

            AnalyticsManager.TrackFBLikeClickedEvent(Player.Id);
        }

        public void OnLikeButtonClicked()
        {
            // Tracks the click first, then runs the serialized command when one is assigned.
            TrackLike();

            if (notLoggedInLikeCommand != null)
            {
                notLoggedInLikeCommand.Execute();
            }
        }

        /// <summary>
        /// Orders races by their own CompareTo; used for races that are neither highlighted nor
        /// under an open bet.
        /// </summary>
        public class RaceComparer : IComparer<IRaceInfo>
        {
            public int Compare(IRaceInfo info1, IRaceInfo info2)
            {
                return info1.CompareTo(info2);
            }
        }
    }
}
