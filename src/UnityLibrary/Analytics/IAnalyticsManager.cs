/*
 * Declares the game's analytics contract: a readiness flag, a user id setter, and one Track method
 * per game event. Each Track method takes the event's figures as plain parameters and returns
 * nothing. The interface extends IGuiDebug, so any implementation also has to meet that interface.
 */
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    /// <summary>
    /// The game's analytics events (AnalyticsManager sends them to AppsFlyer and Flurry;
    /// AnalyticsManagerStub drops them).
    /// </summary>
    public interface IAnalyticsManager : IGuiDebug
    {
        /// <summary>
        /// Reports readiness only. The interface itself puts no order on calls, so whether Track
        /// methods may be called before this turns true is left to each implementation.
        /// </summary>
        bool IsInitialized { get; }

        void SetUserID(string userID);
        void TrackCollectDailyBonusEvent(long coins);
        void TrackCollectCollectWelcomeEvent(long coins);
        /// <summary>
        /// The total stake travels as a long, with runnerCount and maxRunnerCount sent side by
        /// side.
        /// </summary>
        void TrackBetEvent(ISportEventKey eventKey, BetType betType, long totalStake, int runnerCount, int maxRunnerCount);
        void TrackInPlayRndBetEvent(ISportEventKey eventKey, BetType betType, long stake);
        void TrackLevelUpEvent(uint level);
        void TrackCloseBetEvent(ISportEventKey eventKey, BetType betType, BetStatus betStatus, long coinAmount, int runnerCount);
        /// <summary>
        /// Price is a float paired with a currency string, while the coins granted travel
        /// separately as a long, along with the purchase and player ids.
        /// </summary>
        void TrackPurchaseEvent(float price, string currency, int quantity, long coinAmount, string purchaseId, string playerId);
        void TrackLiveCommentaryPlayEvent(int delay);
        void TrackShareEvent(string fbUserId, ISportEventKey eventKey, BetType betType);
        void TrackShareBingoWinEvent(string fbUserId);
        void TrackViewCoinStoreEvent(long lackOfCoins);
        void TrackViewOddsEvent(ISportEventKey eventKey, BetType betType, RaceStatus raceStatus, int befoRaceDelay);
        void TrackInviteFriendsEvent(IEnumerable<string> fbUserIdList);
        void TrackFBLoginClickEvent(string playerId);
        void TrackFBLikeClickedEvent(string playerId);
        void TrackViewTutorialEvent();
        void TrackDeepLinkEvent(string payload);
        void TrackViewParadeRingEvent(ISportEventKey eventKey, BetType betType, int loadDuration, int befoRaceDelay);
        void TrackViewRaceEvent(ISportEventKey eventKey, BetType betType, int loadDuration, int afterRaceDelay, bool isLive);
        /// <summary>
        /// Takes the same price, currency, quantity and id fields as TrackPurchaseEvent, plus the
        /// event key and the ids of the bets being closed; the next method has an identical
        /// signature.
        /// </summary>
        void TrackCloseLostBingoBetsEvent(ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId);
        void TrackCloseLostAWBetsEvent(ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId);
        void TrackCloseBingoCardEvent(long cardId, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins);
        /// <summary>
        /// This and TrackRestartAWGameEvent share one signature, so only the method name tells the
        /// two events apart; both carry delay, stage number, win flag, per-outcome race counts and
        /// coins.
        /// </summary>
        void TrackCloseAWStageEvent(long delay, int stageNumber, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins);
        void TrackRestartAWGameEvent(long delay, int stageNumber, bool isWinning, int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount, long coins);
    }
}
