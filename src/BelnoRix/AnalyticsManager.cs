/*
 * Sends each game analytics call to two optional tracking back ends, an AppsFlyer manager and a
 * Flurry manager, and each back end gets its own event and parameter names. Start checks the
 * serialized references and runs Init. Init sets a single ready flag when at least one back end
 * reports IsInitialized, then records the app launch. Every tracking method returns when that flag
 * is false. Otherwise it builds a string-to-string parameter dictionary for each back end that is
 * present and ready. The IGuiDebug members draw a scrollable panel that shows the flag and both
 * managers' own debug panels.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UnityLibrary.Analytics;
using UnityLibrary.Debuging;

using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class AnalyticsManager : MonoBehaviour, IAnalyticsManager, IGuiDebug
    {
        #region Static

        /// <summary>
        /// Event and parameter names sent to the AppsFlyer manager. Most values match FlurryEvents,
        /// but the purchase-related names and the level key carry an af_ prefix here. A new event
        /// therefore needs an entry in both classes under the same member name.
        /// </summary>
        static class AppsFlyerEvents
        {
            /// <summary>
            /// Sent with no parameters by TrackLaunchEvent, once per Start when at least one back
            /// end is ready.
            /// </summary>
            public const string LaunchEvent = "launched";
            public const string BetEvent = "bet_placed";
            public const string InPlayRandomBetEvent = "inplay_random_bet_placed";
            public const string CloseBetEvent = "bet_closed";
            public const string LevelUpEvent = "level_achieved";
            public const string CollectDailyBonusEvent = "daily_bonus";
            public const string CollectWelcomeBonusEvent = "welcome_bonus";
            public const string ViewOddsEvent = "odds_view";
            public const string ShareEvent = "fb_win_shared";
            public const string ShareBingoWinEvent = "fb_bingo_win_shared";
            public const string InviteFriendsEvent = "fb_friends_invited";
            public const string ViewRaceEvent = "race_view";
            public const string ViewParadeRingEvent = "parade_ring_view";
            public const string ViewTutorialEvent = "tutorial_view";
            public const string LiveCommentaryPlayEvent = "commentary_played";
            public const string FBLikeClickedEvent = "fb_like_clicked";
            public const string ViewCoinStoreEvent = "coin_store_view";
            public const string FBLoginClickEvent = "fb_login_clicked";
            public const string DeepLinkEvent = "deep_link";
            /// <summary>
            /// Purchase uses af_purchase here, while FlurryEvents.PurchaseEvent is plain purchase.
            /// TrackPurchaseEvent takes each name from its own class.
            /// </summary>
            public const string PurchaseEvent = "af_purchase";
            public const string EventIdName = "event_id";
            public const string BetTypeName = "game_type";
            public const string EventTypeName = "event_type";
            public const string CoinAmountName = "coins";
            public const string DealOfTheDayName = "deal_of_the_day";
            public const string StatusName = "status";
            public const string DelayName = "delay";
            /// <summary>
            /// The wait key carries the before-race delay for the odds and parade ring views.
            /// TrackViewRaceEvent also sends its afterRaceDelay under this same key.
            /// </summary>
            public const string BefoRaceDelayName = "wait";
            public const string IsRaceLiveName = "is_live";
            /// <summary>
            /// The level key differs between back ends: af_level here, level for Flurry.
            /// </summary>
            public const string NewLevelName = "af_level";
            public const string FBUserIdName = "uid";
            public const string BetIdName = "bet_ids";
            public const string PlayerIdName = "player_id";
            /// <summary>
            /// Sent only when a deep link payload is non-empty; TrackDeepLinkEvent otherwise sends
            /// the event bare.
            /// </summary>
            public const string PayloadName = "payload";
            public const string CompetitorCountName = "competitor_count";
            public const string MaxCompetitorCountName = "max_competitor_count";
            public const string RatioCompetitorCountName = "ratio_competitor_count";
            /// <summary>
            /// These five purchase keys, currency through content type, use the af_ prefix.
            /// TrackPurchaseEvent and TrackCloseLostBetsEvent both use them.
            /// </summary>
            public const string CurrencyCountName = "af_currency";
            public const string RevenueCountName = "af_revenue";
            public const string QuantityName = "af_quantity";
            public const string ContentIdName = "af_content_id";
            public const string ContentTypeName = "af_content_type";
            /// <summary>
            /// Lost bingo bets and lost AW bets are both reported under this one event name. Only
            /// the content type parameter set by the two callers tells them apart.
            /// </summary>
            public const string CloseLostBingoBetsEvent = "lost_bingo_bet_closed";
            public const string CloseBingoCardEvent = "bingo_card_closed";
            public const string BingoCardIdName = "card_id";
            public const string RestartAWGameEvent = "restart_aw_game";
            public const string CloseAWStageEvent = "close_aw_stage";
            public const string AWStageNumberName = "stage_number";
            /// <summary>
            /// The keys from is_winning through cancelled_race_count are shared by the bingo card
            /// close, AW stage close and AW restart events.
            /// </summary>
            public const string IsWinningName = "is_winning";
            public const string RaceCountName = "race_count";
            public const string WinningRaceCountName = "winning_race_count";
            public const string LostRaceCountName = "lost_race_count";
            public const string CancelledRaceCountName = "cancelled_race_count";
        }

        /// <summary>
        /// Flurry counterpart of AppsFlyerEvents with the same member names, so each tracking
        /// method can build both dictionaries side by side. Values differ only for PurchaseEvent,
        /// NewLevelName and the currency, revenue, quantity, content id and content type keys.
        /// </summary>
        static class FlurryEvents
        {
            public const string LaunchEvent = "launched";
            public const string BetEvent = "bet_placed";
            public const string InPlayRandomBetEvent = "inplay_random_bet_placed";
            public const string CloseBetEvent = "bet_closed";
            public const string LevelUpEvent = "level_achieved";
            public const string CollectDailyBonusEvent = "daily_bonus";
            public const string CollectWelcomeBonusEvent = "welcome_bonus";
            public const string ViewOddsEvent = "odds_view";
            public const string ShareEvent = "fb_win_shared";
            public const string ShareBingoWinEvent = "fb_bingo_win_shared";
            public const string InviteFriendsEvent = "fb_friends_invited";
            public const string ViewRaceEvent = "race_view";
            public const string ViewParadeRingEvent = "parade_ring_view";
            public const string ViewTutorialEvent = "tutorial_view";
            public const string LiveCommentaryPlayEvent = "commentary_played";
            public const string FBLikeClickedEvent = "fb_like_clicked";
            public const string ViewCoinStoreEvent = "coin_store_view";
            public const string FBLoginClickEvent = "fb_login_clicked";
            public const string DeepLinkEvent = "deep_link";
            public const string PurchaseEvent = "purchase";
            public const string EventIdName = "event_id";
            public const string BetTypeName = "game_type";
            public const string EventTypeName = "event_type";
            public const string CoinAmountName = "coins";
            public const string DealOfTheDayName = "deal_of_the_day";
            public const string StatusName = "status";
            public const string DelayName = "delay";
            public const string BefoRaceDelayName = "wait";
            public const string IsRaceLiveName = "is_live";
            public const string NewLevelName = "level";
            public const string FBUserIdName = "uid";
            public const string BetIdName = "bet_ids";
            public const string PlayerIdName = "player_id";
            public const string PayloadName = "payload";
            public const string CompetitorCountName = "competitor_count";
            public const string MaxCompetitorCountName = "max_competitor_count";
            public const string RatioCompetitorCountName = "ratio_competitor_count";
            public const string CurrencyCountName = "currency";
            public const string RevenueCountName = "revenue";
            public const string QuantityName = "quantity";
            public const string ContentIdName = "content_id";
            public const string ContentTypeName = "content_type";
            public const string CloseLostBingoBetsEvent = "lost_bingo_bet_closed";
            public const string CloseBingoCardEvent = "bingo_card_closed";
            public const string BingoCardIdName = "card_id";
            public const string RestartAWGameEvent = "restart_aw_game";
            public const string CloseAWStageEvent = "close_aw_stage";
            public const string AWStageNumberName = "stage_number";
            public const string IsWinningName = "is_winning";
            public const string RaceCountName = "race_count";
            public const string WinningRaceCountName = "winning_race_count";
            public const string LostRaceCountName = "lost_race_count";
            public const string CancelledRaceCountName = "cancelled_race_count";
        }
        #endregion

        #region SerializeField

        /// <summary>
        /// Assigned in the Inspector, and either may be left empty. Every use in this class checks
        /// for null first.
        /// </summary>
        [SerializeField] AppsFlyerManager appsFlyerManager;
        [SerializeField] FlurryManager flurryManager;

        #endregion

        #region Fields

        /// <summary>
        /// Set only by Init, which runs once from Start. It records whether at least one back end
        /// was ready at that moment and is not recomputed afterwards.
        /// </summary>
        bool isInitialized;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only view of the ready flag; every tracking method and the debug panel consult it.
        /// </summary>
        public bool IsInitialized { get { return isInitialized; } }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the serialized components through their interfaces, so the rest of the class
        /// calls only IAppsFlyerManager and IFlurryManager members.
        /// </summary>
        IAppsFlyerManager AppsFlyerManager { get { return appsFlyerManager; } }
        IFlurryManager FlurryManager { get { return flurryManager; } }

        #endregion

        #region Mono

        /// <summary>
        /// Init reads each manager's IsInitialized here. Its value at Start therefore decides
        /// whether this component tracks anything for the rest of its lifetime.
        /// </summary>
        void Start()
        {
            // A missing reference is only passed to Check at warning level. Startup continues, and
            // Init treats the null manager as unavailable.
            this.Check("AppsFlyerManager", AppsFlyerManager != null, LogType.Warning);
            this.Check("FlurryManager", FlurryManager != null, LogType.Warning);

            Init();
        }

        #endregion

        #region Methods

        void Init()
        {
            // Keeps a repeated call from re-sending the launch events once the flag is already
            // true.
            if (IsInitialized) return;

            // && binds tighter than ||, so this reads as (AppsFlyer present and ready) or (Flurry
            // present and ready), and one ready back end is enough. For example, AppsFlyer null
            // and Flurry ready gives true, and later calls still skip AppsFlyer through their own
            // per-manager checks.
            isInitialized = AppsFlyerManager != null && AppsFlyerManager.IsInitialized || FlurryManager != null && FlurryManager.IsInitialized;

            // Called even when the flag is false; TrackAppLaunch then returns at its own guard.
            TrackAppLaunch();
        }

        /// <summary>
        /// Lets each ready manager run its own launch tracking, then also sends the named launched
        /// event through TrackLaunchEvent, so one launch produces both.
        /// </summary>
        void TrackAppLaunch()
        {
            if (!IsInitialized) return;

            // A null or not-ready manager is skipped without error, while the other one still
            // runs.
            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackAppLaunch();
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackAppLaunch();
            }

            TrackLaunchEvent();
        }

        /// <summary>
        /// Sends the plain launched event, with no parameters, to each ready back end.
        /// </summary>
        void TrackLaunchEvent()
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.LaunchEvent);
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.LaunchEvent);
            }
        }

        /// <summary>
        /// The tracking methods below share one pattern. Each returns on the ready flag, then
        /// builds a fresh dictionary with that back end's key names for every back end that is
        /// non-null and ready, and sends it. A missing or not-ready back end is skipped silently.
        /// Here the coin amount is sent as its decimal string, so 500 becomes "500".
        /// </summary>
        void IAnalyticsManager.TrackCollectDailyBonusEvent(long coins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CollectDailyBonusEvent,
                    new Dictionary<string, string>() {
                        { AppsFlyerEvents.CoinAmountName, coins.ToString() }
                    });
            }

            // Flurry gets the same data under its own key names. With both back ends ready, the
            // event is recorded once in each.
            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CollectDailyBonusEvent, new Dictionary<string, string> {
                        { FlurryEvents.CoinAmountName, coins.ToString() }
                    });
            }
        }

        /// <summary>
        /// Same shape as the daily bonus event, using the welcome bonus event name and the coins
        /// key.
        /// </summary>
        void IAnalyticsManager.TrackCollectCollectWelcomeEvent(long coins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CollectWelcomeBonusEvent, new Dictionary<string, string> {
                        { AppsFlyerEvents.CoinAmountName, coins.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CollectWelcomeBonusEvent, new Dictionary<string, string> {
                        { FlurryEvents.CoinAmountName, coins.ToString() }
                    });
            }
        }

        /// <summary>
        /// A null eventKey drops the event for both back ends, because its EventType is read below.
        /// The ratio entry joins the counts as text: runnerCount 3 and maxRunnerCount 8 give "3/8"
        /// alongside the separate 3 and 8 entries. A maximum of 0 involves no division and just
        /// gives "3/0".
        /// </summary>
        void IAnalyticsManager.TrackBetEvent(ISportEventKey eventKey, BetType betType, long totalStake, int runnerCount, int maxRunnerCount)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                // Enum values such as betType are sent by member name through ToString. Keys in a
                // dictionary initializer must be distinct, because a repeated key throws
                // ArgumentException when the dictionary is built.
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.BetEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey)},
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.CoinAmountName, totalStake.ToString() },
                        { AppsFlyerEvents.CompetitorCountName, runnerCount.ToString() },
                        { AppsFlyerEvents.MaxCompetitorCountName, maxRunnerCount.ToString() },
                        { AppsFlyerEvents.RatioCompetitorCountName, string.Format("{0}/{1}", runnerCount, maxRunnerCount) }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.BetEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey) },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.CoinAmountName, totalStake.ToString() },
                        { FlurryEvents.CompetitorCountName, runnerCount.ToString() },
                        { FlurryEvents.MaxCompetitorCountName, maxRunnerCount.ToString() },
                        { FlurryEvents.RatioCompetitorCountName, string.Format("{0}/{1}", runnerCount, maxRunnerCount) }
                    });
            }
        }

        /// <summary>
        /// Random in-play bet. It sends the same identifying entries as TrackBetEvent (event id,
        /// event type, bet type) plus the single stake, with no competitor counts.
        /// </summary>
        void IAnalyticsManager.TrackInPlayRndBetEvent(ISportEventKey eventKey, BetType betType, long stake)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.InPlayRandomBetEvent, new Dictionary<string, string> {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey)},
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.CoinAmountName, stake.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.InPlayRandomBetEvent, new Dictionary<string, string> {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey)},
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.CoinAmountName, stake.ToString() }
                    });
            }
        }

        /// <summary>
        /// The level goes under af_level for AppsFlyer and under level for Flurry, taken from each
        /// class's NewLevelName.
        /// </summary>
        void IAnalyticsManager.TrackLevelUpEvent(uint level)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.LevelUpEvent, new Dictionary<string, string> {
                        { AppsFlyerEvents.NewLevelName, level.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.LevelUpEvent, new Dictionary<string, string> {
                        { FlurryEvents.NewLevelName, level.ToString() }
                    });
            }
        }

        /// <summary>
        /// Reports a settled bet with its BetStatus name under the status key, alongside event, bet
        /// type, coin amount and runner count. Unlike TrackBetEvent, it sends no maximum or ratio
        /// entry.
        /// </summary>
        void IAnalyticsManager.TrackCloseBetEvent(ISportEventKey eventKey, BetType betType, BetStatus betStatus, long coinAmount, int runnerCount)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CloseBetEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey)},
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.StatusName, betStatus.ToString() },
                        { AppsFlyerEvents.CoinAmountName, Mathf.RoundToInt(coinAmount).ToString() },
                        { AppsFlyerEvents.CompetitorCountName, runnerCount.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CloseBetEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey) },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.StatusName, betStatus.ToString() },
                        { FlurryEvents.CoinAmountName, Mathf.RoundToInt(coinAmount).ToString() },
                        { FlurryEvents.CompetitorCountName, runnerCount.ToString() }
                    });
            }
        }

        /// <summary>
        /// Purchase data goes out under the af_ prefixed keys for AppsFlyer and under plain keys
        /// for Flurry, and the content type is fixed to coins. The price comes from float.ToString,
        /// so its text follows the current culture's number format. A null currency, purchaseId or
        /// playerId is stored as a null value, which Dictionary allows.
        /// </summary>
        void IAnalyticsManager.TrackPurchaseEvent(float price, string currency, int quantity, long coinAmount, string purchaseId, string playerId)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.PurchaseEvent, new Dictionary<string, string>()
                {
                    { AppsFlyerEvents.CurrencyCountName, currency },
                    { AppsFlyerEvents.RevenueCountName, price.ToString() },
                    { AppsFlyerEvents.QuantityName, quantity.ToString() },
                    { AppsFlyerEvents.CoinAmountName, coinAmount.ToString() },
                    { AppsFlyerEvents.ContentIdName, purchaseId },
                    { AppsFlyerEvents.ContentTypeName, "coins" },
                    { AppsFlyerEvents.PlayerIdName, playerId }
                });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.PurchaseEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.CurrencyCountName, currency },
                        { FlurryEvents.RevenueCountName, price.ToString() },
                        { FlurryEvents.QuantityName, quantity.ToString() },
                        { FlurryEvents.CoinAmountName, coinAmount.ToString() },
                        { FlurryEvents.ContentIdName, purchaseId },
                        { FlurryEvents.ContentTypeName, "coins" },
                        { FlurryEvents.PlayerIdName, playerId }
                    });
            }
        }

        /// <summary>
        /// Sends the commentary delay as a single delay entry.
        /// </summary>
        void IAnalyticsManager.TrackLiveCommentaryPlayEvent(int delay)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.LiveCommentaryPlayEvent, new Dictionary<string, string> {
                        { AppsFlyerEvents.DelayName, delay.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.LiveCommentaryPlayEvent, new Dictionary<string, string> {
                        { FlurryEvents.DelayName, delay.ToString() }
                    });
            }
        }

        /// <summary>
        /// Only the ready flag is checked here, so callers must pass a non-null eventKey; its
        /// EventType is read for each ready back end. No event id entry is sent, only user id,
        /// event type and bet type.
        /// </summary>
        void IAnalyticsManager.TrackShareEvent(string fbUserId, ISportEventKey eventKey, BetType betType)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ShareEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.FBUserIdName, fbUserId },
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ShareEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.FBUserIdName, fbUserId },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() }
                    });
            }
        }

        /// <summary>
        /// Sends only the user id, stored as given.
        /// </summary>
        void IAnalyticsManager.TrackShareBingoWinEvent(string fbUserId)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ShareBingoWinEvent, new Dictionary<string, string> {
                        { AppsFlyerEvents.FBUserIdName, fbUserId }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ShareBingoWinEvent, new Dictionary<string, string> {
                        { FlurryEvents.FBUserIdName, fbUserId }
                    });
            }
        }

        /// <summary>
        /// The lackOfCoins argument goes under the shared coins key as a decimal string.
        /// </summary>
        void IAnalyticsManager.TrackViewCoinStoreEvent(long lackOfCoins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ViewCoinStoreEvent, new Dictionary<string, string>
                        {
                            { AppsFlyerEvents.CoinAmountName, lackOfCoins.ToString() }
                        });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ViewCoinStoreEvent, new Dictionary<string, string>
                        {
                            { FlurryEvents.CoinAmountName, lackOfCoins.ToString() }
                        });
            }
        }

        /// <summary>
        /// raceStatus goes under status by enum name, and befoRaceDelay under the wait key. A null
        /// eventKey drops the event.
        /// </summary>
        void IAnalyticsManager.TrackViewOddsEvent(ISportEventKey eventKey, BetType betType, RaceStatus raceStatus, int befoRaceDelay)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ViewOddsEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey) },
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.StatusName, raceStatus.ToString() },
                        { AppsFlyerEvents.BefoRaceDelayName, befoRaceDelay.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ViewOddsEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey) },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.StatusName, raceStatus.ToString() },
                        { FlurryEvents.BefoRaceDelayName, befoRaceDelay.ToString() }
                    });
            }
        }

        /// <summary>
        /// Returns on a null or empty list before touching either back end. The ids are joined into
        /// one bracketed string, so ids a and b become "[ a, b ]". Any() and ToArray() each
        /// enumerate the sequence, so a lazily built sequence is walked once for the check and once
        /// per ready back end.
        /// </summary>
        void IAnalyticsManager.TrackInviteFriendsEvent(IEnumerable<string> fbUserIdList)
        {
            if (!IsInitialized) return;
            if (fbUserIdList == null || !fbUserIdList.Any()) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.InviteFriendsEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.FBUserIdName, string.Format("[ {0} ]", string.Join(", ", fbUserIdList.ToArray())) }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.InviteFriendsEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.FBUserIdName, string.Format("[ {0} ]", string.Join(", ", fbUserIdList.ToArray())) }
                    });
            }
        }

        /// <summary>
        /// Sends the player id under player_id to both back ends.
        /// </summary>
        void IAnalyticsManager.TrackFBLoginClickEvent(string playerId)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.FBLoginClickEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.PlayerIdName, playerId }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.FBLoginClickEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.PlayerIdName, playerId }
                    });
            }
        }

        /// <summary>
        /// Sends the event with no parameters; playerId goes into neither call.
        /// </summary>
        void IAnalyticsManager.TrackFBLikeClickedEvent(string playerId)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.FBLikeClickedEvent);
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.FBLikeClickedEvent);
            }
        }

        /// <summary>
        /// Takes no arguments and sends only the event name.
        /// </summary>
        void IAnalyticsManager.TrackViewTutorialEvent()
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ViewTutorialEvent);
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ViewTutorialEvent);
            }
        }

        /// <summary>
        /// A null or empty payload sends the event without parameters. AppsFlyer gets this as a
        /// null dictionary argument, while Flurry uses its parameterless overload. Both paths add a
        /// payload entry only when there is text.
        /// </summary>
        void IAnalyticsManager.TrackDeepLinkEvent(string payload)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.DeepLinkEvent, !string.IsNullOrEmpty(payload) ? new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.PayloadName, payload }
                    } : null);
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                if (string.IsNullOrEmpty(payload))
                {
                    FlurryManager.TrackEvent(FlurryEvents.DeepLinkEvent);
                }
                else
                {
                    FlurryManager.TrackEvent(FlurryEvents.DeepLinkEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.PayloadName, payload }
                    });
                }
            }
        }

        /// <summary>
        /// loadDuration goes under the delay key and befoRaceDelay under wait, the same keys
        /// TrackViewRaceEvent uses.
        /// </summary>
        void IAnalyticsManager.TrackViewParadeRingEvent(ISportEventKey eventKey, BetType betType, int loadDuration, int befoRaceDelay)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ViewParadeRingEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey) },
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.DelayName, loadDuration.ToString() },
                        { AppsFlyerEvents.BefoRaceDelayName, befoRaceDelay.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ViewParadeRingEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey) },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.DelayName, loadDuration.ToString() },
                        { FlurryEvents.BefoRaceDelayName, befoRaceDelay.ToString() }
                    });
            }
        }

        /// <summary>
        /// Same as the parade ring view, except that afterRaceDelay fills the wait key. isLive adds
        /// is_live as "True" or "False", from bool.ToString.
        /// </summary>
        void IAnalyticsManager.TrackViewRaceEvent(ISportEventKey eventKey, BetType betType, int loadDuration, int afterRaceDelay, bool isLive)
        {
            if (!IsInitialized || eventKey == null) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.ViewRaceEvent, new Dictionary<string, string>
                    {
                        { AppsFlyerEvents.EventIdName, EventKeyToString(eventKey) },
                        { AppsFlyerEvents.EventTypeName, eventKey.EventType.ToString() },
                        { AppsFlyerEvents.BetTypeName, betType.ToString() },
                        { AppsFlyerEvents.DelayName, loadDuration.ToString() },
                        { AppsFlyerEvents.BefoRaceDelayName, afterRaceDelay.ToString() },
                        { AppsFlyerEvents.IsRaceLiveName, isLive.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.ViewRaceEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.EventIdName, EventKeyToString(eventKey) },
                        { FlurryEvents.EventTypeName, eventKey.EventType.ToString() },
                        { FlurryEvents.BetTypeName, betType.ToString() },
                        { FlurryEvents.DelayName, loadDuration.ToString() },
                        { FlurryEvents.BefoRaceDelayName, afterRaceDelay.ToString() },
                        { FlurryEvents.IsRaceLiveName, isLive.ToString() }
                    });
            }
        }

        /// <summary>
        /// Shared body for the two lost-bets methods below. contentType is the only value that
        /// differs between them, and both send the lost_bingo_bet_closed event name. A null
        /// eventKey or betIds drops the event, and eventKey is not read for anything else. Bet ids
        /// are bracket-joined, so an empty list gives "[  ]" with two spaces.
        /// </summary>
        void TrackCloseLostBetsEvent(string contentType, ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId)
        {
            if (!IsInitialized || eventKey == null || betIds == null) return;

            // Unlike TrackPurchaseEvent, no coins entry is sent here.
            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CloseLostBingoBetsEvent, new Dictionary<string, string>()
                    {
                        { AppsFlyerEvents.CurrencyCountName, currency },
                        { AppsFlyerEvents.RevenueCountName, price.ToString() },
                        { AppsFlyerEvents.QuantityName, quantity.ToString() },
                        { AppsFlyerEvents.ContentIdName, purchaseId },
                        { AppsFlyerEvents.ContentTypeName, contentType },
                        { AppsFlyerEvents.PlayerIdName, playerId },
                        { AppsFlyerEvents.BetIdName, string.Format("[ {0} ]", string.Join(", ", betIds.ToArray())) }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CloseLostBingoBetsEvent, new Dictionary<string, string>
                    {
                        { FlurryEvents.CurrencyCountName, currency },
                        { FlurryEvents.RevenueCountName, price.ToString() },
                        { FlurryEvents.QuantityName, quantity.ToString() },
                        { FlurryEvents.ContentIdName, purchaseId },
                        { FlurryEvents.ContentTypeName, contentType },
                        { FlurryEvents.PlayerIdName, playerId },
                        { FlurryEvents.BetIdName, string.Format("[ {0} ]", string.Join(", ", betIds.ToArray())) }
                    });
            }
        }

        /// <summary>
        /// Tags the shared lost-bets event with content type replace_bingo_bet.
        /// </summary>
        void IAnalyticsManager.TrackCloseLostBingoBetsEvent(ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId)
        {
            TrackCloseLostBetsEvent("replace_bingo_bet", eventKey, betIds, price, currency, quantity, purchaseId, playerId);
        }

        /// <summary>
        /// Same as the bingo variant, but with content type replace_aw_bet.
        /// </summary>
        void IAnalyticsManager.TrackCloseLostAWBetsEvent(ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId)
        {
            TrackCloseLostBetsEvent("replace_aw_bet", eventKey, betIds, price, currency, quantity, purchaseId, playerId);
        }

        /// <summary>
        /// Sends card id, win flag, the four race counters and coins. The counters are sent as
        /// given, and nothing checks that winning, lost and cancelled add up to raceCount.
        /// </summary>
        void IAnalyticsManager.TrackCloseBingoCardEvent(long cardId, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CloseBingoCardEvent, new Dictionary<string, string>()
                    {
                        { AppsFlyerEvents.BingoCardIdName, cardId.ToString() },
                        { AppsFlyerEvents.IsWinningName, isWinning.ToString() },
                        { AppsFlyerEvents.RaceCountName, raceCount.ToString() },
                        { AppsFlyerEvents.WinningRaceCountName, winningRaceCount.ToString() },
                        { AppsFlyerEvents.LostRaceCountName, lostRaceCount.ToString() },
                        { AppsFlyerEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                        { AppsFlyerEvents.CoinAmountName, coins.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CloseBingoCardEvent, new Dictionary<string, string>()
                    {
                        { FlurryEvents.BingoCardIdName, cardId.ToString() },
                        { FlurryEvents.IsWinningName, isWinning.ToString() },
                        { FlurryEvents.RaceCountName, raceCount.ToString() },
                        { FlurryEvents.WinningRaceCountName, winningRaceCount.ToString() },
                        { FlurryEvents.LostRaceCountName, lostRaceCount.ToString() },
                        { FlurryEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                        { FlurryEvents.CoinAmountName, coins.ToString() }
                    });
            }
        }

        /// <summary>
        /// Sends the long delay under delay, plus the stage number and the same outcome counters as
        /// the bingo card event.
        /// </summary>
        void IAnalyticsManager.TrackCloseAWStageEvent(long delay, int stageNumber, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.CloseAWStageEvent, new Dictionary<string, string>()
                    {
                        { AppsFlyerEvents.DelayName, delay.ToString() },
                        { AppsFlyerEvents.AWStageNumberName, stageNumber.ToString() },
                        { AppsFlyerEvents.IsWinningName, isWinning.ToString() },
                        { AppsFlyerEvents.RaceCountName, raceCount.ToString() },
                        { AppsFlyerEvents.WinningRaceCountName, winningRaceCount.ToString() },
                        { AppsFlyerEvents.LostRaceCountName, lostRaceCount.ToString() },
                        { AppsFlyerEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                        { AppsFlyerEvents.CoinAmountName, coins.ToString() }
                    });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.CloseAWStageEvent, new Dictionary<string, string>()
                    {
                        { FlurryEvents.DelayName, delay.ToString() },
                        { FlurryEvents.AWStageNumberName, stageNumber.ToString() },
                        { FlurryEvents.IsWinningName, isWinning.ToString() },
                        { FlurryEvents.RaceCountName, raceCount.ToString() },
                        { FlurryEvents.WinningRaceCountName, winningRaceCount.ToString() },
                        { FlurryEvents.LostRaceCountName, lostRaceCount.ToString() },
                        { FlurryEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                        { FlurryEvents.CoinAmountName, coins.ToString() }
                    });
            }
        }

        /// <summary>
        /// Builds the same dictionary as TrackCloseAWStageEvent, under the restart_aw_game event
        /// name.
        /// </summary>
        void IAnalyticsManager.TrackRestartAWGameEvent(long delay, int stageNumber, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.TrackEvent(AppsFlyerEvents.RestartAWGameEvent, new Dictionary<string, string>
                {
                   { AppsFlyerEvents.DelayName, delay.ToString() },
                   { AppsFlyerEvents.AWStageNumberName, stageNumber.ToString() },
                   { AppsFlyerEvents.IsWinningName, isWinning.ToString() },
                   { AppsFlyerEvents.RaceCountName, raceCount.ToString() },
                   { AppsFlyerEvents.WinningRaceCountName, winningRaceCount.ToString() },
                   { AppsFlyerEvents.LostRaceCountName, lostRaceCount.ToString() },
                   { AppsFlyerEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                   { AppsFlyerEvents.CoinAmountName, coins.ToString() }
                });
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.TrackEvent(FlurryEvents.RestartAWGameEvent, new Dictionary<string, string>
                {
                   { FlurryEvents.DelayName, delay.ToString() },
                   { FlurryEvents.AWStageNumberName, stageNumber.ToString() },
                   { FlurryEvents.IsWinningName, isWinning.ToString() },
                   { FlurryEvents.RaceCountName, raceCount.ToString() },
                   { FlurryEvents.WinningRaceCountName, winningRaceCount.ToString() },
                   { FlurryEvents.LostRaceCountName, lostRaceCount.ToString() },
                   { FlurryEvents.CancelledRaceCountName, cancelledRaceCount.ToString() },
                   { FlurryEvents.CoinAmountName, coins.ToString() }
                });
            }
        }

        /// <summary>
        /// Forwards the user id to each ready back end's SetUserID. Like tracking, it does nothing
        /// when the ready flag was false at Start, so an id set then is never passed on.
        /// </summary>
        void IAnalyticsManager.SetUserID(string userID)
        {
            if (!IsInitialized) return;

            if (AppsFlyerManager != null && AppsFlyerManager.IsInitialized)
            {
                AppsFlyerManager.SetUserID(userID);
            }

            if (FlurryManager != null && FlurryManager.IsInitialized)
            {
                FlurryManager.SetUserID(userID);
            }
        }

        /// <summary>
        /// Returns the key's own ToString text, or an empty string for null. Every caller in this
        /// class has already returned on a null key, so they never get the empty case.
        /// </summary>
        string EventKeyToString(ISportEventKey eventKey)
        {
            return eventKey != null ? eventKey.ToString() : string.Empty;
        }

        #endregion

        #region IGuiDebug

        /// <summary>
        /// Size reported through GuiSizeHint. It starts at 300 by 20 and is updated at the end of
        /// each GuiWindowFunction pass.
        /// </summary>
        Vector2 guiSizeHint = new Vector2(300, 20);
        /// <summary>
        /// Scroll position kept between GUI calls; GUI.BeginScrollView returns the updated value.
        /// </summary>
        Vector2 scrollVector = Vector2.zero;
        /// <summary>
        /// Measured during one draw pass and used to size the scroll content on the next. The first
        /// pass therefore works with zero height, and the layout settles one frame later.
        /// </summary>
        float contentHeight;
        float contentWidth;

        Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

        /// <summary>
        /// Draws an empty box as the background across the whole viewport, then the panel contents
        /// on top.
        /// </summary>
        void IGuiDebug.UpdateGui(Rect viewport)
        {
            GUI.Box(viewport, string.Empty);
            GuiWindowFunction(viewport);
        }

        /// <summary>
        /// Lays out a caption, then a scroll view holding an info section and each present
        /// manager's own debug panel. Sizes measured while drawing are written back to
        /// contentWidth, contentHeight and guiSizeHint for the next pass.
        /// </summary>
        void GuiWindowFunction(Rect viewport)
        {
            GUIContent caption = new GUIContent();
            caption.text = "AnalyticsManager";
            // Content is never narrower than 80 pixels, even before anything has been measured.
            contentWidth = Mathf.Max(80, contentWidth);
            Rect contentRt = new Rect(0, 0, contentWidth, contentHeight);
            // Leaves two pixels of margin on each side of the viewport.
            float captionWidth = viewport.width - 4;
            // viewWidth holds the height of the scroll area: the viewport height less 4 margin
            // pixels and the 22-pixel caption row. For a 300 by 200 viewport, captionWidth is 296
            // and this is 174.
            float viewWidth = viewport.height - 4 - 22;
            // The skin's label alignment is shared by all label drawing, so the centered caption
            // alignment is saved and restored around the caption draw.
            TextAnchor oldAlignment = GUI.skin.label.alignment;
            GUI.skin.label.alignment = TextAnchor.UpperCenter;
            GUI.Label(new Rect(viewport.x + 2, viewport.y + 2, captionWidth, 22), caption.text);
            GUI.skin.label.alignment = oldAlignment;
            // Reserves 17 pixels for the vertical scrollbar when last pass's content height
            // exceeds the visible height. With 174 visible and 250 content, the content width is
            // raised to at least captionWidth 296 and then reduced to 279.
            int showScrollBar = viewWidth < contentHeight ? 17 : 0;
            contentRt.width = Mathf.Max(contentRt.width, captionWidth);
            contentRt.width -= showScrollBar;
            // The scroll area sits below the caption. Every rect drawn until EndScrollView is
            // relative to the content rect, which starts at 0,0.
            scrollVector = GUI.BeginScrollView(new Rect(viewport.x + 2, viewport.y + 2 + 22, captionWidth, viewWidth), scrollVector, new Rect(0, 0, contentRt.width, contentRt.height));
            // offsetY runs down the content, and each row adds its height plus a 2-pixel gap.
            float offsetY = 2;

            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUI.skin.label.fontStyle = FontStyle.Italic;
            // Section headers are italic 25-pixel rows; values are normal 20-pixel rows.
            GUI.Label(new Rect(0, offsetY, contentRt.width, 25), "Info:");
            offsetY += 27;
            GUI.skin.label.fontStyle = FontStyle.Normal;
            caption.text = string.Format("Initialized = {0}", IsInitialized);
            // The measured width of this line feeds contentWidth, so the panel widens to fit the
            // text on the next pass.
            contentWidth = Mathf.Max(GUI.skin.label.CalcSize(caption).x, contentWidth);
            GUI.Label(new Rect(0, offsetY, contentRt.width, 20), caption.text);
            offsetY += 22;

            GUI.skin.label.fontStyle = FontStyle.Italic;
            GUI.Label(new Rect(0, offsetY, contentRt.width, 25), "Managers:");
            offsetY += 27;
            GUI.skin.label.fontStyle = FontStyle.Normal;

            // Each manager draws itself into a rect as tall as its own GuiSizeHint height plus 24
            // pixels. Its hint width, plus the scrollbar allowance and 4 margin pixels, can widen
            // this panel.
            if (AppsFlyerManager != null)
            {
                AppsFlyerManager.UpdateGui(new Rect(2, offsetY, contentRt.width, AppsFlyerManager.GuiSizeHint.y + 22 + 2));
                contentWidth = Mathf.Max(AppsFlyerManager.GuiSizeHint.x + showScrollBar + 4, contentWidth);
                // A further 20 pixels separate the AppsFlyer panel from the Flurry panel; no gap
                // follows the last panel.
                offsetY += AppsFlyerManager.GuiSizeHint.y + 22 + 2 + 20;
            }

            if (FlurryManager != null)
            {
                FlurryManager.UpdateGui(new Rect(2, offsetY, contentRt.width, FlurryManager.GuiSizeHint.y + 22 + 2));
                contentWidth = Mathf.Max(FlurryManager.GuiSizeHint.x + showScrollBar + 4, contentWidth);
                offsetY += FlurryManager.GuiSizeHint.y + 22 + 2;
            }

            // The total height adds the 22-pixel caption and 2 bottom pixels to offsetY. Tracing
            // with both manager hints 40 high: the fixed rows bring offsetY from 2 to 78,
            // AppsFlyer adds 64 plus 20 to reach 162, and Flurry adds 64 to reach 226. That gives
            // 22 + 226 + 4 - 2 = 250.
            contentHeight = 22 + offsetY + 4 - 2;
            // The hint never drops below the initial 300 by 20 floor; whatever reads GuiSizeHint
            // sees the enlarged size from the next call on.
            guiSizeHint.y = Mathf.Max(20, contentHeight);
            guiSizeHint.x = Mathf.Max(300, contentWidth);
            // Closes the scroll view opened above; each draw since BeginScrollView is clipped to
            // it.
            GUI.EndScrollView();
        }
        #endregion
    }
}
