/*
 * Runs a betting slip for one race and bet type: it holds up to four chosen competitors, a stake
 * the player steps up and down, and the total stake and estimated win shown beside them. Show
 * reads the player's bet records to pick a panel. That panel is the results panel, the
 * before-the-race panel with an optional race-scene load, or the betting rules. Add,
 * DeleteCompetitorBet and the stake buttons change the slot list and stake, and each change ends
 * in UpdateView, which redraws totals and buttons. PlaceBet takes coins, locks the slip through
 * FixBet and raises BetPlaced; Hide resets all per-race state so the next Show starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using strange.extensions.context.api;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Debugging;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.Tables;
using Constants = BelnoRix.Constants;
using BelnoRix.Gui;
using BelnoRix.Networking;
using BelnoRix.Tutorial;
using Object = UnityEngine.Object;

namespace BelnoRix.Gui
{
    /// <summary>
    /// A Strange IoC view: injected properties are only used from Start onward, so any Show call
    /// that comes before Start is held back and replayed there.
    /// </summary>
    public class BettingSlipView : View
    {
        /// <summary>
        /// Serializable pair type so the inspector can map each sport event type to its rules
        /// panel.
        /// </summary>
        [Serializable]
        private class BettingRulesViewMapping : UnityKeyValuePair<SportEventType, BettingRulesView>
        {
        }

        /// <summary>
        /// Serializable pair type mapping a sport event type to an effect, used for the
        /// add-competitor and place-bet effects.
        /// </summary>
        [Serializable]
        private class EffectMapping : UnityKeyValuePair<SportEventType, Effect>
        {
        }

        /// <summary>
        /// Awake requires exactly four slip views here; each one becomes a fixed slot in
        /// competitorBets.
        /// </summary>
        [SerializeField]
        List<CompetitorSlipView> competitorSlipViews;

        /// <summary>
        /// Placeholder objects, one per possible slot; ShowChosenHorsesBacks turns on those for
        /// slots the race allows but that are still empty.
        /// </summary>
        [SerializeField]
        List<GameObject> chosenHorsesBacks;

        [SerializeField]
        EventButton placeBetButton;

        [SerializeField]
        EventButton updateBetButton;

        [SerializeField]
        EventButton closeBetButton;

        [SerializeField]
        CurrencyView stakeSizeView;

        [SerializeField]
        EventButton IncStakeButton;

        [SerializeField]
        EventButton DecStakeButton;

        [SerializeField]
        CurrencyView totalStakeView;

        [SerializeField]
        CurrencyView estimatedWinView;

        [SerializeField]
        Effect addCoinsEffect;

        [SerializeField]
        List<BettingRulesViewMapping> bettingRulesViewList = new List<BettingRulesViewMapping>();

        [SerializeField]
        List<EffectMapping> addCompetitorEffectList = new List<EffectMapping>();

        [SerializeField]
        List<EffectMapping> placeBetEffectList = new List<EffectMapping>();

        [SerializeField]
        BeforeTheRaceView beforeTheRaceView;

        [SerializeField]
        AssetBundleSceneLoader sceneLoader;

        [SerializeField]
        RaceResultsLoader raceResultsView;

        /// <summary>
        /// PlayerPrefs key under which the last chosen stake is saved between sessions, except
        /// during the tutorial.
        /// </summary>
        const string StakeName = "stake";

        /// <summary>
        /// Working stake. UpdateView rounds and clamps it into the player level's range unless the
        /// slip is fixed; read it through Stake so the saved value gets loaded.
        /// </summary>
        private long stake;
        /// <summary>
        /// Bounds that NextStake, PrevStake and RoundedStake refresh from the player level record.
        /// UpdateView resets both to 1 before refreshing them, and the stake buttons are enabled
        /// against them.
        /// </summary>
        private long stakeMin = 1;
        private long stakeMax = 10;

        /// <summary>
        /// Undefined means no race is shown; Hide puts it back to this.
        /// </summary>
        private BetType betType = BetType.Undefined;

        /// <summary>
        /// One entry per slip view. A null Value marks an empty slot, and filled slots are kept
        /// contiguous from the start of the list by DeleteCompetitorBet.
        /// </summary>
        private List<UnityKeyValuePair<CompetitorSlipView, ICompetitorInfo>> competitorBets = new List<UnityKeyValuePair<CompetitorSlipView, ICompetitorInfo>>();

        /// <summary>
        /// Set in Start; until then Show(raceInfo, betType) only records its arguments and sets
        /// showOnStart.
        /// </summary>
        private bool initialized;
        private bool showOnStart;
        /// <summary>
        /// True while the rules panel opened by Show is still up; cleared when that panel raises
        /// Closed, so a later Show re-opens it only if it was never dismissed.
        /// </summary>
        private bool isBettingRulesViewShown;
        /// <summary>
        /// False until the first full Show after a Hide; it lets the rules panel open automatically
        /// once per opening of the slip.
        /// </summary>
        private bool wasShown;
        /// <summary>
        /// Key of the race whose competitor update is in flight, so repeated Show calls for the
        /// same race don't dispatch it twice.
        /// </summary>
        private ISportEventKey loadingLiveRaceEventKey;
        /// <summary>
        /// Number of competitors with Runner status in the current race, counted in Show; it feeds
        /// the max bet count and the odds estimate.
        /// </summary>
        private int competitorCount;
        /// <summary>
        /// True when the player holds a bet of the current bet type on this race that is not
        /// Closed; it disables placing another bet.
        /// </summary>
        private bool anyBetOnThisRace;

        private IRaceInfo raceInfo;

        /// <summary>
        /// Race whose bets were collected by CloseRaceBets; Show then keeps the close button
        /// disabled for that race.
        /// </summary>
        private ISportEventKey collectedRaceEventKey;

        /// <summary>
        /// While fixed, Stake returns fixedStake and the stake cannot be changed; FixBet sets it,
        /// and UnfixBet, Hide or showing another race or bet type clears it.
        /// </summary>
        private bool isFixed;
        private long fixedStake;

        /// <summary>
        /// Raised with the removed competitor's key after DeleteCompetitorBet empties a slot.
        /// </summary>
        public event Action<ISportEventItemKey> BetRemoved;
        /// <summary>
        /// Raised after the stake changes through the increase or decrease buttons.
        /// </summary>
        public event Action Updated;
        /// <summary>
        /// Raised by PlaceBet with the request and the race's max bet count, after coins were taken
        /// and the slip was fixed.
        /// </summary>
        public event Action<BetRequestData, int> BetPlaced;
        /// <summary>
        /// Raised whenever the slip asks to be closed: a close click, a failed scene load, a lack
        /// of coins for a simulated race, or Collect All.
        /// </summary>
        public event Action Closed;

        #region Injects

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        [Inject]
        public IRaceContextData RaceContextData { get; set; }

        [Inject]
        public UpdateCompetitorsSignal UpdateCompetitorsSignal { get; set; }

        [Inject]
        public RacecourseContextsManager RacecourseContextsManager { get; set; }

        [Inject]
        public CreateLiveOddsConnectionSignal CreateLiveOddsConnectionSignal { get; set; }

        [Inject]
        public CloseBetsSignal CloseBetsSignal { get; set; }

        [Inject]
        public ShowNewBingoBetSignal ShowNewBingoBetSignal { get; private set; }

        [Inject]
        public ShowNewAWBetSignal ShowNewAWBetSignal { get; private set; }

        [Inject]
        public LackOfCoinsSignal LackOfCoinsSignal { get; private set; }

        #endregion Injects

        /// <summary>
        /// Returns the fixed stake while a bet is fixed. Otherwise it loads the saved stake on
        /// first read, then returns the working stake.
        /// </summary>
        public long Stake
        {
            get
            {
                if (isFixed)
                {
                    return fixedStake;
                }

                if (isLastStakeLoaded == false)
                {
                    stake = LoadLastStake();
                }

                return stake;
            }
        }

        /// <summary>
        /// Stake multiplied by the number of filled slots; for example, a stake of 5 with 3
        /// competitors gives 15, the coins PlaceBet asks for.
        /// </summary>
        private long TotalStake
        {
            get { return Stake * HorseCount; }
        }

        public IRaceInfo RaceInfo
        {
            get { return raceInfo; }
        }

        /// <summary>
        /// Sums an estimate over the filled slots. A competitor that already has an open bet of
        /// this type is priced with that bet's recorded odds and amount; any other competitor is
        /// priced with its current odds and the current Stake. All estimates use the runner count,
        /// and the sum is rounded to a whole number.
        /// </summary>
        private ulong EstimatedWin
        {
            get
            {
                if (Tables == null || Tables == null)
                {
                    return default(ulong);
                }

                var estimateWin = default(double);
                foreach (var pair in competitorBets)
                {
                    if (pair.Value == null)
                    {
                        continue;
                    }

                    // Matches by bet type, competitor key and sport event type, and ignores Closed
                    // bets so collected bets don't count again.
                    var existedBet = Tables.GetRecords<BetRecord.Info>().FirstOrDefault(b =>
                        b.BetType == betType &&
                        b.CompetitorKey.Equals(pair.Value.Key) &&
                        b.SportEventType == pair.Value.SportEventType &&
                        b.BetStatus != BetStatus.Closed);

                    if (existedBet != null)
                    {
                        estimateWin += OddsHelper.GetEstimatedPlaceWin(
                            existedBet.WinNumerator, existedBet.WinDenominator,
                            existedBet.PlaceNumerator, existedBet.PlaceDenominator,
                            existedBet.Amount, competitorCount);
                    }
                    else
                    {
                        estimateWin += OddsHelper.GetEstimatedPlaceWin(
                            pair.Value.WinNumerator, pair.Value.WinDenominator,
                            pair.Value.PlaceNumerator, pair.Value.PlaceDenominator,
                            Stake, competitorCount);
                    }
                }

                return (ulong)Math.Round(estimateWin);
            }
        }

        /// <summary>
        /// Chooses a scene for the race and loads it, storing the race context the loaded scene
        /// reads. It returns false, with the context reset, when a dependency or race data is
        /// missing, no scene info exists, the parade ring is disabled or the load fails.
        /// </summary>
        private bool LoadRaceScene(IRaceInfo raceInfo, ILiveOddsProvider liveOddsProvider)
        {
            if (sceneLoader == null || RaceContextData == null)
            {
                return false;
            }

            if (raceInfo == null)
            {
                Debug.LogWarning("BettingSlipView failed to show race with null data");
                return false;
            }

            var sceneName = string.Empty;
            string[] assetBundleKeys = null;
            var providerIdSceneName = string.Empty;
            string[] providerIdAssetBundleKeys = null;

            var sceneInfo = RacecourseContextsManager.GetRacecourseSceneInfo(raceInfo);

            // When no scene info exists for this racecourse, or it has no scene name, the default
            // racecourse scene info is used.
            if (sceneInfo == null || string.IsNullOrEmpty(sceneInfo.SceneName))
            {
                sceneInfo = RacecourseContextsManager.GetDefaultRacecourseSceneInfo(raceInfo);
                if (sceneInfo != null)
                {
                    if (DebugManager.IsDebugMode)
                    {
                        Debug.LogFormat("BettingSlipView will load DEFAULT scene '{0}' for event '{1}' of '{2}' type " +
                            "in with country with '{3}' ID", sceneInfo.SceneName, raceInfo.Name, raceInfo.SportEventType, raceInfo.CountryId);
                    }
                }
            }
            else
            {
                Debug.LogFormat("BettingSlipView will load scene '{0}' for event '{1}' of '{2}' type in '{3}' county",
                    sceneInfo.SceneName, raceInfo.Name, raceInfo.SportEventType, raceInfo.CountryId);
            }

            if (sceneInfo != null)
            {
                // && binds tighter than ||, so a Started race goes straight to the racecourse
                // scene only when its provider is in the live-odds list; Live and Finished races
                // always do.
                if (raceInfo.RaceStatus == RaceStatus.Live ||
                    raceInfo.RaceStatus == RaceStatus.Finished ||
                    raceInfo.RaceStatus == RaceStatus.Started && Constants.LiveOddsProviderIds.Contains(raceInfo.EventKey.ProviderId))
                {
                    sceneName = sceneInfo.SceneName;
                    assetBundleKeys = sceneInfo.AssetBundleKeys;
                    providerIdSceneName = sceneInfo.SceneName;
                    providerIdAssetBundleKeys = sceneInfo.AssetBundleKeys;
                }
                else
                {
                    // A race that has not begun opens the parade ring scene, but the racecourse
                    // scene and keys are still stored in the context so the racecourse can be
                    // loaded from there later. If no parade ring info exists, sceneName stays
                    // empty and the load below fails without a warning.
                    if (sceneInfo.IsParadeRingEnadled)
                    {
                        var paradeRingSceneInfo = RacecourseContextsManager.GetParadeRingSceneInfo();
                        if (paradeRingSceneInfo != null)
                        {
                            sceneName = paradeRingSceneInfo.SceneName;
                            assetBundleKeys = paradeRingSceneInfo.AssetBundleKeys;
                            providerIdSceneName = sceneInfo.SceneName;
                            providerIdAssetBundleKeys = sceneInfo.AssetBundleKeys;
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("Parade ring is disabled for race '{0}'", raceInfo.Name);
                        return false;
                    }
                }
            }
            else
            {
                Debug.LogWarningFormat("Cannot get RacecourseSceneInfo for race {0}", raceInfo.EventKey);
                return false;
            }

            if (sceneLoader != null)
            {
                // The context is cleared before each field is set, so nothing from an earlier race
                // remains if a field isn't assigned.
                RaceContextData.Reset();
                RaceContextData.EventKey = raceInfo.EventKey;
                RaceContextData.BetType = betType;
                // Copies the working stake field, not the Stake property, so a fixed stake is not
                // what gets stored here.
                RaceContextData.LastStake = stake;
                RaceContextData.InitTime = Time.timeSinceLevelLoad;
                RaceContextData.SceneName = providerIdSceneName;
                RaceContextData.AssetBundleKeys = providerIdAssetBundleKeys;
                RaceContextData.LiveOddsProvider = liveOddsProvider;
                // Asset bundle loading is used only when at least one key is non-empty; otherwise
                // the scene is loaded by name alone.
                if (assetBundleKeys != null && assetBundleKeys.Any(k => !string.IsNullOrEmpty(k)))
                {
                    if (!sceneLoader.LoadLevel(sceneName, assetBundleKeys))
                    {
                        Debug.LogWarningFormat("BettingSlipView couldn't load asset bundle scene '{0}' with '{1}' keys for race '{2}'",
                            sceneName, string.Join("', '", assetBundleKeys), raceInfo.Name);

                        RaceContextData.Reset();
                        return false;
                    }
                }
                else if (string.IsNullOrEmpty(sceneName) || !sceneLoader.LoadLevel(sceneName))
                {
                    if (!string.IsNullOrEmpty(sceneName))
                    {
                        Debug.LogWarningFormat("BettingSlipView couldn't load scene '{0}' for race '{1}'", sceneName, raceInfo.Name);
                    }
                    RaceContextData.Reset();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts filled slots only; the slot list itself always has one entry per slip view.
        /// </summary>
        private int HorseCount
        {
            get { return competitorBets.Count(x => x.Value != null); }
        }

        /// <summary>
        /// Validates serialized references and subscribes to their events. Then it builds the empty
        /// slot list, clears the slips and loads the saved stake. The unsubscriptions in OnDestroy
        /// mirror these subscriptions.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.Check("addCoinsEffect", addCoinsEffect != null);
            this.Check("stakeSizeView", stakeSizeView != null);

            foreach (var bettingRules in bettingRulesViewList.Select(m => m.Value))
            {
                if (this.Check("bettingRulesView", bettingRules != null))
                {
                    bettingRules.Hide();
                    bettingRules.Closed += OnBettingRulesViewClosed;
                }
            }

            if (this.Check("IncButton", IncStakeButton != null))
            {
                IncStakeButton.Clicked += IncreaseStake;
            }

            if (this.Check("DecButton", DecStakeButton != null))
            {
                DecStakeButton.Clicked += DecreaseStake;
            }

            this.Check("totalStakeView", totalStakeView != null);
            this.Check("estimatedWinView", estimatedWinView != null);

            // Only a complete set of four non-null slip views is registered; otherwise
            // competitorBets stays empty and Add always returns false.
            if (this.Check("competitorSlipViews",
                    competitorSlipViews.Count() == 4 && !competitorSlipViews.Any(v => v == null)))
            {
                foreach (var v in competitorSlipViews)
                {
                    v.DeleteClicked += DeleteCompetitorBet;
                    competitorBets.Add(new UnityKeyValuePair<CompetitorSlipView, ICompetitorInfo>(v, null));
                }
            }

            this.Check("chosenHorsesBacks", chosenHorsesBacks.Count() > 0 && !chosenHorsesBacks.Any(v => v == null));

            if (this.Check("placeBetButton", placeBetButton != null))
            {
                placeBetButton.Clicked += PlaceBet;
            }

            if (this.Check("updateBetButton", updateBetButton != null))
            {
                updateBetButton.Clicked += UpdateBet;
            }

            if (this.Check("closeBetButton", closeBetButton != null))
            {
                closeBetButton.Clicked += CloseRaceBets;
            }

            if (this.Check("raceResultsView", raceResultsView != null))
            {
                raceResultsView.CollectAllClicked += OnCollectAllClicked;
                raceResultsView.CloseClicked += OnBeforeTheRaceViewCloseClicked;
                raceResultsView.ViewRaceClicked += OnViewRaceClicked;
                raceResultsView.Hide();
            }
            this.Check("sceneLoader", sceneLoader);

            if (this.Check("beforeTheRaceView", beforeTheRaceView != null))
            {
                beforeTheRaceView.CloseClicked += OnBeforeTheRaceViewCloseClicked;
                beforeTheRaceView.ViewRaceClicked += OnViewRaceClicked;
            }

            Clear();

            stake = LoadLastStake();
        }

        /// <summary>
        /// Reads the saved stake from PlayerPrefs. During the tutorial the saved value is ignored,
        /// and a missing or unparsable value falls back to stakeMin, which is 1 when called from
        /// Awake. Either way it marks the stake as loaded so Stake does not reload it.
        /// </summary>
        private long LoadLastStake()
        {
            long result;

            var stakeString = !SimpleTutorialController.isStarted ?
                PlayerPrefsManager.GetString(StakeName, string.Empty) : null;

            if (string.IsNullOrEmpty(stakeString) == false)
            {
                if (long.TryParse(stakeString, out result) == false)
                {
                    result = stakeMin;
                }
            }
            else
            {
                result = stakeMin;
            }

            isLastStakeLoaded = true;
            return result;
        }

        /// <summary>
        /// Runs once injection is done. It replays a Show that came before initialization, then
        /// resets the race context data left over from any earlier race scene.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            this.Check("Player", this.Player != null);
            this.Check("Constants", this.Constants != null);
            this.Check("Tables", Tables != null);

            initialized = true;
            if (showOnStart)
            {
                Show(raceInfo, betType);
            }
            showOnStart = false;

            if (RaceContextData != null)
            {
                RaceContextData.Reset();
            }
        }

        /// <summary>
        /// Unsubscribes from each event that Awake or runtime code subscribed to and empties the
        /// slot list, so destroyed child views don't call back into this view.
        /// </summary>
        protected override void OnDestroy()
        {
            if (placeBetButton != null)
            {
                placeBetButton.Clicked -= PlaceBet;
            }

            if (closeBetButton != null)
                closeBetButton.Clicked -= CloseRaceBets;

            foreach (var bet in competitorBets)
            {
                if (bet.Key != null)
                {
                    bet.Key.DeleteClicked -= DeleteCompetitorBet;
                }
            }
            competitorBets.Clear();

            if (raceResultsView != null)
            {
                raceResultsView.CollectAllClicked -= OnCollectAllClicked;
                raceResultsView.CloseClicked -= OnBeforeTheRaceViewCloseClicked;
                raceResultsView.ViewRaceClicked -= OnViewRaceClicked;
            }

            if (beforeTheRaceView != null)
            {
                beforeTheRaceView.ViewRaceClicked -= OnViewRaceClicked;
                beforeTheRaceView.CloseClicked -= OnBeforeTheRaceViewCloseClicked;
            }

            foreach (var bettingRules in bettingRulesViewList.Select(m => m.Value))
            {
                if (bettingRules != null)
                {
                    bettingRules.Closed -= OnBettingRulesViewClosed;
                }
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Moves to the next stake step. Nothing happens while fixed or when clamping leaves the
        /// stake unchanged, e.g. at the maximum. Otherwise the new stake is saved outside the
        /// tutorial, the view is redrawn and Updated is raised.
        /// </summary>
        public void IncreaseStake()
        {
            var currentStake = NextStake;
            if (!isFixed && stake != currentStake)
            {
                stake = currentStake;

                if (!SimpleTutorialController.isStarted)
                {
                    PlayerPrefsManager.SetString(StakeName, stake.ToString());
                }

                UpdateView();
                UnityLibrary.Additions.EventSender.SendEvent(Updated);
            }
        }

        /// <summary>
        /// Asks the player level record for the step above Stake and clamps it to that level's
        /// bounds. For example, a max of 10 and a next step of 12 give 10. As a side effect it
        /// refreshes stakeMin and stakeMax; without a record it logs and returns the current stake.
        /// </summary>
        private long NextStake
        {
            get
            {
                var playerLevelRecord = Tables.GetRecord<PlayerLevelRecord.Info>(Player.Level);
                if (playerLevelRecord == null)
                {
                    Debug.LogWarning(string.Format("BettingSlipView failed to get PlayerLevelRecord '{0}'", Player.Level));
                }
                else
                {
                    stakeMax = Math.Max(1, playerLevelRecord.MaxStake);
                    stakeMin = Math.Max(playerLevelRecord.MinStake, 1);
                    // stakeMin ends as the record's minimum capped at stakeMax; this value
                    // replaces the one set on the line before.
                    stakeMin = Math.Min(playerLevelRecord.MinStake, stakeMax);

                    var nextStake = playerLevelRecord.GetNextStake(Stake);
                    nextStake = Math.Max(nextStake, stakeMin);
                    nextStake = Math.Min(nextStake, stakeMax);
                    return nextStake;
                }

                return stake;
            }
        }

        /// <summary>
        /// Mirror of IncreaseStake using PrevStake; nothing happens while fixed or at the lower
        /// bound.
        /// </summary>
        public void DecreaseStake()
        {
            var currentStake = PrevStake;
            if (!isFixed && stake != currentStake)
            {
                stake = currentStake;

                if (!SimpleTutorialController.isStarted)
                {
                    PlayerPrefsManager.SetString(StakeName, stake.ToString());
                }

                UpdateView();
                UnityLibrary.Additions.EventSender.SendEvent(Updated);
            }
        }

        /// <summary>
        /// Asks the level record for the step below the working stake field and clamps it to the
        /// level's bounds. It refreshes stakeMin and stakeMax and falls back to the current stake
        /// when the level record is missing.
        /// </summary>
        private long PrevStake
        {
            get
            {
                var playerLevelRecord = Tables.GetRecord<PlayerLevelRecord.Info>(Player.Level);
                if (playerLevelRecord == null)
                {
                    Debug.LogWarning(string.Format("BettingSlipView failed to get PlayerLevelRecord '{0}'", Player.Level));
                }
                else
                {
                    stakeMax = Math.Max(1, playerLevelRecord.MaxStake);
                    stakeMin = Math.Max(playerLevelRecord.MinStake, 1);
                    stakeMin = Math.Min(playerLevelRecord.MinStake, stakeMax);

                    var prevStake = playerLevelRecord.GetPrevStake(stake);
                    prevStake = Math.Max(prevStake, stakeMin);
                    prevStake = Math.Min(prevStake, stakeMax);
                    return prevStake;
                }

                return stake;
            }
        }

        /// <summary>
        /// Snaps the working stake onto the level's stake steps and into its range. UpdateView
        /// calls it on every redraw while unfixed, so a stake loaded from PlayerPrefs or left from
        /// an earlier level gets corrected here.
        /// </summary>
        private long RoundedStake()
        {
            var playerLevelRecord = Tables.GetRecord<PlayerLevelRecord.Info>(Player.Level);
            if (playerLevelRecord == null)
            {
                Debug.LogWarning(string.Format("BettingSlipView failed to get PlayerLevelRecord '{0}'", Player.Level));
            }
            else
            {
                stakeMax = Math.Max(1, playerLevelRecord.MaxStake);
                stakeMin = Math.Max(playerLevelRecord.MinStake, 1);
                stakeMin = Math.Min(playerLevelRecord.MinStake, stakeMax);

                var roundedStake = playerLevelRecord.RoundStake(stake);
                roundedStake = Math.Max(roundedStake, stakeMin);
                roundedStake = Math.Min(roundedStake, stakeMax);
                return roundedStake;
            }

            return stake;
        }

        /// <summary>
        /// Puts a competitor into the first empty slot and shows it on that slot's view. It returns
        /// false for null, for a competitor already on the slip, or when no slot is free. An
        /// unforced add also fails once filled slots reach the race's max bet count, e.g. a max of
        /// 2 blocks a third add even with four slots. A forced add skips that limit and the add
        /// effect.
        /// </summary>
        public bool Add(ICompetitorInfo competitorInfo, bool forced)
        {
            if (competitorInfo == null || Contains(competitorInfo.Key))
            {
                return false;
            }
            var slot = competitorBets.Find(p => p.Value == null);
            if (slot == null || slot.Key == null)
            {
                return false;
            }

            if (!forced)
            {
                var count = 0;
                foreach (var b in competitorBets)
                {
                    if (b.Value != null)
                        count++;
                }
                if (count >= MaxBetCountForRace())
                {
                    return false;
                }
            }

            competitorBets[competitorBets.IndexOf(slot)].Value = competitorInfo;

            slot.Key.Show(competitorInfo);
            UpdateView();
            if (!forced)
            {
                var addCompetitorEffect = addCompetitorEffectList.Find(p => p.Key == competitorInfo.SportEventType);
                if (addCompetitorEffect != null && addCompetitorEffect.Value != null)
                {
                    addCompetitorEffect.Value.Play();
                }
            }
            return true;
        }

        /// <summary>
        /// Locks every slip and the stake at the given value, then redraws. The stake and place-bet
        /// buttons are disabled after UpdateView, because UpdateView itself re-enables them from
        /// the stake bounds.
        /// </summary>
        public void FixBet(long stake)
        {
            foreach (var cs in competitorSlipViews)
            {
                if (cs != null)
                {
                    cs.Fix();
                }
            }
            isFixed = true;
            fixedStake = stake;
            UpdateView();
            if (DecStakeButton != null)
                DecStakeButton.IsEnabled = false;
            if (IncStakeButton != null)
                IncStakeButton.IsEnabled = false;
            placeBetButton.IsEnabled = false;
        }

        /// <summary>
        /// Unlocks the slips and lets UpdateView recompute the button states from the working
        /// stake, which becomes the value of Stake again.
        /// </summary>
        public void UnfixBet()
        {
            foreach (var cs in competitorSlipViews)
            {
                if (cs != null)
                {
                    cs.Unfix();
                }
            }
            isFixed = false;
            UpdateView();
        }

        public bool Contains(ISportEventItemKey competitorKey)
        {
            return competitorBets.Any(p => p.Value != null && p.Value.Key.Equals(competitorKey));
        }

        private bool isLastStakeLoaded;

        /// <summary>
        /// Public entry point. Switching to a different race object or bet type drops the fixed
        /// state, and the slip is activated. Before Start the call is only recorded, to be replayed
        /// there.
        /// </summary>
        public void Show(IRaceInfo raceInfo, BetType betType)
        {
            if (!ReferenceEquals(this.raceInfo, raceInfo) || this.betType != betType)
            {
                isFixed = false;
            }
            this.raceInfo = raceInfo;
            this.betType = betType;
            gameObject.SetActive(true);

            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            Show();
        }

        /// <summary>
        /// Picks the panel for the current race from the player's bet records: the results panel
        /// for a finished or cancelled race with closable bets still to collect; the
        /// before-the-race panel, possibly loading the race scene; or the betting rules. It ends by
        /// redrawing totals and buttons. Inactive objects or missing injections make it return
        /// early.
        /// </summary>
        private void Show()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (Tables == null || Player == null)
            {
                return;
            }

            var closeButtonEnabled = false;
            var cancelBetActive = false;
            var raceIsLive = false;
            if (Tables != null && raceInfo != null)
            {
                var records = Tables.GetRecords<BetRecord.Info>().Where(b => b.BetType == betType);
                // These three flags only look at bets of the current bet type placed on this race;
                // closable and waiting bets count only when some bet on the race is not Closed.
                anyBetOnThisRace = records.Any(b => b.BetStatus != BetStatus.Closed && b.IsPlacedOnRace(raceInfo.EventKey));
                closeButtonEnabled = anyBetOnThisRace && records.Any(b => b.IsPlacedOnRace(raceInfo.EventKey) && b.IsClosable);
                cancelBetActive = anyBetOnThisRace && records.Any(b => b.IsPlacedOnRace(raceInfo.EventKey) && b.BetStatus == BetStatus.Waiting);
            }

            if (closeBetButton != null)
            {
                // Enabled only when closable bets exist and this race's bets were not already
                // collected in this session of the slip.
                closeBetButton.IsEnabled = closeButtonEnabled && raceInfo != null && (collectedRaceEventKey == null || !collectedRaceEventKey.Equals(raceInfo.EventKey));
            }
            GameObjectHelper.SetActive(closeBetButton, false);

            // Counts only competitors whose record exists and has Runner status, so non-runners
            // don't raise the max bet count or affect the odds estimate.
            competitorCount = 0;
            foreach (var competitorKey in raceInfo.CompetitorKeys)
            {
                var competitorRecord = Tables.GetRecord<ICompetitorInfo>(competitorKey);
                if (competitorRecord != null && competitorRecord.Status == CompetitorStatus.Runner)
                {
                    competitorCount++;
                }
            }

            var showResultsView = false;
            // The results panel is picked only when closable bets exist, no ticket of this bet
            // type on the race is still Waiting or Undefined, and the race is Cancelled or
            // Finished. raceIsLive is worked out only inside this branch and stays false
            // otherwise.
            if (closeButtonEnabled)
            {
                if (collectedRaceEventKey == null || raceInfo != null && !ReferenceEquals(collectedRaceEventKey, raceInfo.EventKey))
                {
                    raceIsLive = raceInfo != null && raceInfo.RaceStatus == RaceStatus.Live &&
                                 raceInfo.CompetitorKeys != null && raceInfo.CompetitorKeys.Any();
                    var hasOpenedTickets = Tables.GetRecords<BetRecord.Info>().Any(b => b.IsPlacedOnRace(raceInfo.EventKey, betType) && (b.BetStatus == BetStatus.Waiting || b.BetStatus == BetStatus.Undefined));
                    if (hasOpenedTickets == false)
                    {
                        if (raceInfo == null || raceInfo.RaceStatus == RaceStatus.Cancelled || raceInfo.RaceStatus == RaceStatus.Finished)
                            showResultsView = true;
                    }
                }
            }

            var showBettingRulesView = false;
            if (showResultsView)
            {
                if (beforeTheRaceView != null)
                {
                    beforeTheRaceView.Hide();
                }

                if (raceResultsView)
                {
                    raceResultsView.Show(raceInfo, betType, false);
                }
            }
            else
            {
                if (raceResultsView != null)
                {
                    raceResultsView.Hide();
                }

                // simulatedRace: the player has no bet here but in-play random betting is allowed.
                // simulatedRaceWithLiveOdds: a live race with closable bets and none waiting.
                // liveOdds: the race is Started with a provider in the live-odds list and either
                // kind of bet applies.
                var simulatedRace = (!anyBetOnThisRace && raceInfo != null && raceInfo.InPlayRndBetAllowed);
                var simulatedRaceWithLiveOdds =
                    cancelBetActive == false && anyBetOnThisRace &&
                    raceIsLive && closeButtonEnabled;
                var liveOdds = (simulatedRace || anyBetOnThisRace) &&
                               raceInfo != null && raceInfo.RaceStatus == RaceStatus.Started &&
                               Constants.LiveOddsProviderIds.Contains(raceInfo.EventKey.ProviderId);
                if (UpdateCompetitorsSignal != null && (simulatedRace || simulatedRaceWithLiveOdds || liveOdds))
                {
                    if (DebugManager.IsDebugMode && raceInfo.InPlayRndBetAllowed && anyBetOnThisRace)
                    {
                        Debug.LogWarningFormat(this, "Race {0}: InPlayRndBetAllowed == TRUE, but race has bets", raceInfo.EventKey);
                    }

                    // The loading key stops a second dispatch for a race whose update is still in
                    // flight; both callbacks clear it. The callbacks read the raceInfo field when
                    // they run, so rKey is kept to drop results that arrive after another race was
                    // shown.
                    if (loadingLiveRaceEventKey == null || !loadingLiveRaceEventKey.Equals(raceInfo.EventKey))
                    {
                        var rKey = raceInfo.EventKey;
                        loadingLiveRaceEventKey = raceInfo.EventKey;
                        beforeTheRaceView.Show(raceInfo, betType, true);
                        UpdateCompetitorsSignal.Dispatch(raceInfo.EventKey,
                            () =>
                            {
                                loadingLiveRaceEventKey = null;
                                if (raceInfo != null && raceInfo.EventKey.Equals(rKey))
                                {
                                    if (simulatedRace)
                                    {
                                        var competitorCount = raceInfo.RunnerCount;
                                        // A simulated race needs coins for every bet it may place:
                                        // stake times the max bet count, e.g. 5 × 3 = 15. If the
                                        // player has fewer coins, LackOfCoinsSignal is dispatched
                                        // with that amount and the slip asks to close.
                                        var stake = this.stake * Constants.GetMaxBetCount(betType, competitorCount);
                                        if (raceInfo.InPlayRndBetAllowed && Player.TotalCoins < stake)
                                        {
                                            // Sim bet must be open but no money for remaining bets
                                            LackOfCoinsSignal.Dispatch(stake);
                                            UnityLibrary.Additions.EventSender.SendEvent(Closed);
                                            return;
                                        }
                                    }

                                    // For live odds the connection is created first and passed to
                                    // the scene load; otherwise the scene loads with no odds
                                    // provider. A failed load closes the slip.
                                    if (liveOdds)
                                    {
                                        CreateLiveOddsConnectionSignal.Dispatch(
                                            connection =>
                                            {
                                                if (!LoadRaceScene(raceInfo, connection))
                                                {
                                                    OnBeforeTheRaceViewCloseClicked();
                                                }
                                            },
                                            e =>
                                            {
                                                // A failure that still reports HTTP OK re-runs Show
                                                // for another try; any other status closes the slip.
                                                loadingLiveRaceEventKey = null;
                                                if (e.Status != System.Net.HttpStatusCode.OK)
                                                {
                                                    OnBeforeTheRaceViewCloseClicked();
                                                }
                                                else
                                                {
                                                    Show();
                                                }
                                            });
                                    }
                                    else
                                    {
                                        if (!LoadRaceScene(raceInfo, null))
                                        {
                                            OnBeforeTheRaceViewCloseClicked();
                                        }
                                    }
                                }
                            },
                            e =>
                            {
                                loadingLiveRaceEventKey = null;
                                if (e.Status != System.Net.HttpStatusCode.OK)
                                {
                                    OnBeforeTheRaceViewCloseClicked();
                                }
                                else
                                {
                                    Show();
                                }
                            }, betType);
                    }
                }
                else
                {
                    // With a bet on the race but no live handling, the before-the-race panel is
                    // shown with false; only a slip with no bet on the race falls through to the
                    // rules panel.
                    if (anyBetOnThisRace && beforeTheRaceView != null)
                    {
                        beforeTheRaceView.Show(raceInfo, betType, false);
                    }
                    else
                    {
                        if (beforeTheRaceView != null)
                        {
                            beforeTheRaceView.Hide();
                        }
                        showBettingRulesView = true;
                    }
                }
            }

            // Outside the tutorial, the rules panel opens automatically on the first Show after a
            // Hide. Later calls keep it up only if the player has not closed it; if the rules are
            // not wanted, every rules panel is hidden.
            if (SimpleTutorialController.isStarted == false && raceInfo != null)
            {
                var competitorCount = this.competitorCount;
                // If no runner records were found, the race's own runner count is used for the
                // rules panel.
                if (competitorCount <= 0)
                {
                    competitorCount = raceInfo != null ? raceInfo.RunnerCount : 0;
                }

                if (showBettingRulesView)
                {
                    if (wasShown == false || isBettingRulesViewShown)
                    {
                        isBettingRulesViewShown = true;
                        ShowBettingRulesView(competitorCount);
                    }
                }
                else
                {
                    foreach (var bettingRules in bettingRulesViewList.Select(m => m.Value))
                    {
                        if (bettingRules)
                            bettingRules.Hide();
                    }
                    isBettingRulesViewShown = false;
                }
            }

            UpdateView();

            wasShown = true;
        }

        /// <summary>
        /// Redraws the stake, total stake, estimated win, stake buttons, place-bet button and slot
        /// placeholders. The bounds are reset to 1 and, when unfixed, RoundedStake refreshes them
        /// from the level record. When fixed they stay at 1, so the stake buttons' states here only
        /// matter until FixBet disables them.
        /// </summary>
        private void UpdateView()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (Tables == null || Player == null)
            {
                return;
            }

            stakeMin = 1;
            stakeMax = stakeMin;

            if (!isFixed)
            {
                stake = RoundedStake();
            }
            if (stakeSizeView != null)
            {
                stakeSizeView.Show(Stake, -1, 1);
            }
            if (DecStakeButton != null)
                DecStakeButton.IsEnabled = Stake > stakeMin;
            if (IncStakeButton != null)
                IncStakeButton.IsEnabled = Stake < stakeMax;

            if (totalStakeView != null)
            {
                totalStakeView.Show(TotalStake, -1, 1);
            }
            if (estimatedWinView != null)
            {
                estimatedWinView.Show(EstimatedWin, -1, 1);
            }

            if (placeBetButton != null)
            {
                // Placing is allowed only with at least one competitor chosen and no open bet of
                // this type already on the race.
                placeBetButton.IsEnabled = !anyBetOnThisRace && HorseCount > 0;
            }
            ShowChosenHorsesBacks();
        }

        /// <summary>
        /// Shows the rules panel mapped to the race's sport event type, passing the competitor
        /// count, and hides every other mapped panel. A count of zero or no mapping hides all of
        /// them.
        /// </summary>
        private void ShowBettingRulesView(int count)
        {
            BettingRulesView bettingRules = null;

            var bettingRulesMapping = bettingRulesViewList.Find(p => p.Key == raceInfo.SportEventType);
            if (bettingRulesMapping != null && count > 0)
            {
                bettingRules = bettingRulesMapping.Value;
            }

            foreach (var bettingRulesMapping2 in bettingRulesViewList)
            {
                if (bettingRulesMapping2.Value != bettingRules)
                {
                    bettingRulesMapping2.Value.Hide();
                }
            }

            if (bettingRules != null)
            {
                bettingRules.Show(count);
            }
        }

        /// <summary>
        /// Turns on placeholder i only when slot i is allowed by the max bet count and not yet
        /// filled. For example, a max of 3 with one competitor and four placeholders turns on
        /// indices 1 and 2 only. A max above the placeholder count is logged and capped.
        /// </summary>
        private void ShowChosenHorsesBacks()
        {
            if (chosenHorsesBacks == null)
            {
                return;
            }

            var maxBetCountForRace = MaxBetCountForRace();
            if (maxBetCountForRace > chosenHorsesBacks.Count)
            {
                Debug.LogWarning(string.Format("ChosenHorsesBacks`s size must be {0}, now it is {1}", maxBetCountForRace, chosenHorsesBacks.Count));
                maxBetCountForRace = chosenHorsesBacks.Count;
            }

            for (var i = 0; i < chosenHorsesBacks.Count; i++)
            {
                if (chosenHorsesBacks[i] == null)
                {
                    Debug.LogWarning(string.Format("ChosenHorsesBacks have a null refrence on item #{0}", i));
                }
                else
                {
                    chosenHorsesBacks[i].SetActive(i < maxBetCountForRace && i >= HorseCount);
                }
            }
        }

        /// <summary>
        /// Allowed slots minus filled slots. It can go negative when forced additions went past the
        /// limit.
        /// </summary>
        public int EmptySlotCount
        {
            get { return MaxBetCountForRace() - competitorBets.Count(b => b.Value != null); }
        }

        /// <summary>
        /// Zero when no race is shown or Constants is not injected, which makes unforced Add calls
        /// fail. It uses the runner count from the last Show.
        /// </summary>
        private int MaxBetCountForRace()
        {
            if (raceInfo == null || Constants == null)
            {
                return 0;
            }
            return Constants.GetMaxBetCount(betType, competitorCount);
        }

        /// <summary>
        /// Deactivates the slip and its panels and resets all per-race state. That includes the
        /// collected race, the fixed state, the pending live load and the rules flags, so the next
        /// Show behaves like a first opening. The stake itself is kept.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
            if (raceResultsView != null)
            {
                raceResultsView.Hide();
            }
            HideBeforeTheRaceView();

            Clear();
            collectedRaceEventKey = null;
            raceInfo = null;
            isFixed = false;
            betType = BetType.Undefined;
            loadingLiveRaceEventKey = null;
            wasShown = false;
            isBettingRulesViewShown = false;
            anyBetOnThisRace = false;
        }

        /// <summary>
        /// Empties each slot and hides its view but keeps the slot entries, so the list still has
        /// one entry per slip view.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < competitorBets.Count(); i++)
            {
                if (competitorBets[i] != null && competitorBets[i].Key != null)
                {
                    competitorBets[i].Value = null;
                    competitorBets[i].Key.Hide();
                }
            }
        }

        /// <summary>
        /// Removes a competitor and shifts each later filled slot one place left, so filled slots
        /// stay contiguous. For example, [A, B, C, empty] minus A becomes [B, C, empty, empty]. It
        /// redraws and raises BetRemoved only when the key was on the slip.
        /// </summary>
        public void DeleteCompetitorBet(ISportEventItemKey competitorKey)
        {
            if (competitorKey == null)
            {
                return;
            }
            if (competitorBets.Any(p => p.Value != null && p.Value.Key.Equals(competitorKey)))
            {
                var slot = competitorBets.Find(p => p.Value != null && p.Value.Key.Equals(competitorKey));
                var i = competitorBets.IndexOf(slot);
                slot.Key.Hide();
                slot.Value = null;
                for (var j = i + 1; j < competitorBets.Count(); j++)
                {
                    if (competitorBets[j].Value != null)
                    {
                        competitorBets[j - 1].Value = competitorBets[j].Value;
                        competitorBets[j - 1].Key.Show(competitorBets[j].Value);
                        competitorBets[j].Value = null;
                        competitorBets[j].Key.Hide();
                    }
                }
                UpdateView();
                UnityLibrary.Additions.EventSender.SendEvent(BetRemoved, competitorKey);
            }
        }

        /// <summary>
        /// Needs at least one competitor, injections and a race; if TakeCoins refuses the total
        /// stake, nothing else happens. It then locks the slip and builds one request entry per
        /// filled slot with the competitor's win odds and the stake. It plays the sport's place-bet
        /// effect and hands the request to BetPlaced listeners.
        /// </summary>
        void PlaceBet()
        {
            if (HorseCount == 0 || Tables == null || Player == null || raceInfo == null)
            {
                return;
            }

            if (!Player.TakeCoins(TotalStake))
            {
                return;
            }

            FixBet(Stake);
            var data = new BetRequestData(raceInfo.EventKey, betType);

            foreach (var bet in competitorBets)
            {
                if (bet.Value != null)
                {
                    data.AddBetData(bet.Value.Key, bet.Value.WinNumerator, bet.Value.WinDenominator, Stake);
                }
            }

            var setBetEffect = placeBetEffectList.Find(p => p.Key == raceInfo.SportEventType);
            if (setBetEffect != null && setBetEffect.Value != null)
            {
                setBetEffect.Value.Play();
            }

            UnityLibrary.Additions.EventSender.SendEvent(BetPlaced, data, MaxBetCountForRace());
        }

        /// <summary>
        /// A bet counts as closable only if its own closable flag is set and its race record exists
        /// with a Finished or Cancelled status.
        /// </summary>
        private bool IsBetClosable(BetRecord.Info bet)
        {
            if (bet == null || bet.IsClosable == false)
                return false;

            var raceRecord = Tables.GetRecord<IRaceInfo>(bet.EventKey);
            if (raceRecord != null)
            {
                if (raceRecord.RaceStatus == RaceStatus.Finished || raceRecord.RaceStatus == RaceStatus.Cancelled)
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateBet()
        {
            if (HorseCount == 0 || Tables == null || Player == null)
            {
                return;
            }
        }

        /// <summary>
        /// Collects closable bets of the current type on this race. A Bingo bet set where every bet
        /// is Lost is sent to the new-Bingo flow, Around The World bets to their own flow, and the
        /// rest to CloseBetsSignal, which re-runs Show when it succeeds. The race is then marked
        /// collected even if no bets qualified, so Show keeps the close button disabled for it.
        /// </summary>
        private void CloseRaceBets()
        {
            if (Tables != null && raceInfo != null)
            {
                var bets = Tables.GetRecords<BetRecord.Info>().Where(b => b.IsPlacedOnRace(raceInfo.EventKey, betType) && IsBetClosable(b)).ToList();
                if (bets.Any())
                {
                    if (betType == BetType.Bingo && bets.All(b => b.BetStatus == BetStatus.Lost))
                    {
                        ShowNewBingoBetSignal.Dispatch(raceInfo.EventKey, bets, () => { }, e => { });
                    }
                    else if (betType == BetType.AroundTheWorld)
                    {
                        ShowNewAWBetSignal.Dispatch(raceInfo.EventKey, bets, () => { }, e => { });
                    }
                    else
                    {
                        CloseBetsSignal.Dispatch(betType, bets, () => Show(), e => { });
                    }

                    if (addCoinsEffect != null)
                    {
                        addCoinsEffect.Play();
                    }
                }
                if (closeBetButton != null)
                {
                    closeBetButton.IsEnabled = false;
                }
                if (raceResultsView != null)
                {
                    raceResultsView.Hide();
                }
                GameObjectHelper.SetActive(closeBetButton, false);
                collectedRaceEventKey = raceInfo.EventKey;
            }
        }

        /// <summary>
        /// Collects the bets first, then asks the slip to close.
        /// </summary>
        private void OnCollectAllClicked()
        {
            CloseRaceBets();
            UnityLibrary.Additions.EventSender.SendEvent(Closed);
        }

        private void OnBeforeTheRaceViewCloseClicked()
        {
            UnityLibrary.Additions.EventSender.SendEvent(Closed);
        }

        private void OnBettingRulesViewClosed()
        {
            isBettingRulesViewShown = false;
        }

        /// <summary>
        /// Loads the race scene with no live odds provider; a failed load is not reported further
        /// here.
        /// </summary>
        private void OnViewRaceClicked()
        {
            LoadRaceScene(raceInfo, null);
        }

        public void HideBeforeTheRaceView()
        {
            if (beforeTheRaceView != null)
            {
                beforeTheRaceView.Hide();
            }
        }

        /// <summary>
        /// Works only on an active slip; it hides every rules panel but leaves
        /// isBettingRulesViewShown as it was.
        /// </summary>
        public void DissableBetting()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            foreach (var bettingRules in bettingRulesViewList.Select(m => m.Value))
            {
                if (bettingRules != null)
                {
                    bettingRules.Hide();
                }
            }
        }
    }
}
