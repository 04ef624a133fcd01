/*
 * Accepts every analytics tracking call and user id and discards it, while also serving as a debug
 * GUI panel that reports a fixed size and draws nothing. No method reads or changes any state, so
 * the calls can come in any order and any number of times. The only value that reaches a caller is
 * the false initialization flag and the 300 by 20 size hint.
 */
using System.Collections.Generic;
using UnityEngine;
using BelnoRix;
using UnityLibrary.Debuging;


namespace UnityLibrary.Analytics
{
  /// <summary>
  /// Every member is an explicit interface implementation, so code holding a variable typed as this
  /// class reaches only the constructor; tracking and GUI calls go through IAnalyticsManager or
  /// IGuiDebug references.
  /// </summary>
  public class AnalyticsManagerStub : IAnalyticsManager, IGuiDebug
  {
    /// <summary>
    /// Always false, so callers that check it see a manager that never becomes initialized, yet the
    /// tracking methods below still accept calls.
    /// </summary>
    bool IAnalyticsManager.IsInitialized { get { return false; } }

    /// <summary>
    /// Width 300, height 20; nothing in the class reassigns it after construction.
    /// </summary>
    private Vector2 guiSizeHint = new Vector2(300, 20);

    /// <summary>
    /// Sets up no state beyond the field initializer above.
    /// </summary>
    public AnalyticsManagerStub ()
    {
    }

    /// <summary>
    /// The user id is not stored, so no later tracking call is tagged with it.
    /// </summary>
    void IAnalyticsManager.SetUserID (string userID)
    {
    }

    void IAnalyticsManager.TrackCollectDailyBonusEvent (long coins)
    {
    }

    void IAnalyticsManager.TrackCollectCollectWelcomeEvent (long coins)
    {
    }

    /// <summary>
    /// All arguments are ignored without checks, so a null eventKey or a negative stake returns
    /// normally.
    /// </summary>
    void IAnalyticsManager.TrackBetEvent (ISportEventKey eventKey, BetType betType, long
                               totalStake, int runnerCount, int maxRunnerCount)
    {
    }

    void IAnalyticsManager.TrackInPlayRndBetEvent (ISportEventKey eventKey, BetType betType,
                                        long stake)
    {
    }

    void IAnalyticsManager.TrackLevelUpEvent (uint level)
    {
    }

    void IAnalyticsManager.TrackCloseBetEvent (ISportEventKey eventKey, BetType betType,
                                    BetStatus betStatus, long coinAmount, int runnerCount)
    {
    }

    void IAnalyticsManager.TrackPurchaseEvent (float price, string currency, int quantity,
                                    long coinAmount, string purchaseId, string playerId)
    {
    }

    void IAnalyticsManager.TrackLiveCommentaryPlayEvent (int delay)
    {
    }

    void IAnalyticsManager.TrackShareEvent (string fbUserId, ISportEventKey eventKey, BetType betType)
    {
    }

    void IAnalyticsManager.TrackShareBingoWinEvent (string fbUserId)
    {
    }

    void IAnalyticsManager.TrackViewCoinStoreEvent (long lackOfCoins)
    {
    }

    void IAnalyticsManager.TrackViewOddsEvent (ISportEventKey eventKey, BetType betType,
                                    RaceStatus raceStatus, int befoRaceDelay)
    {
    }

    /// <summary>
    /// The sequence is never enumerated, so a lazily built list is not evaluated here and null is
    /// accepted.
    /// </summary>
    void IAnalyticsManager.TrackInviteFriendsEvent (IEnumerable<string> fbUserIdList)
    {
    }

    void IAnalyticsManager.TrackFBLoginClickEvent (string playerId)
    {
    }

    void IAnalyticsManager.TrackFBLikeClickedEvent (string playerId)
    {
    }

    void IAnalyticsManager.TrackViewTutorialEvent ()
    {
    }

    void IAnalyticsManager.TrackDeepLinkEvent (string payload)
    {
    }

    void IAnalyticsManager.TrackViewParadeRingEvent (ISportEventKey eventKey, BetType betType,
                                          int loadDuration, int befoRaceDelay)
    {
    }

    void IAnalyticsManager.TrackViewRaceEvent (ISportEventKey eventKey, BetType betType,
                                    int loadDuration, int afterRaceDelay, bool isLive)
    {
    }

    /// <summary>
    /// As above, betIds is never enumerated and the purchase details are dropped.
    /// </summary>
    void IAnalyticsManager.TrackCloseLostBingoBetsEvent (ISportEventKey eventKey, IEnumerable<string>
                                              betIds, float price, string currency, int quantity, string purchaseId, string playerId)
    {
    }

    void IAnalyticsManager.TrackCloseBingoCardEvent (long cardId, bool isWinning,
                                          int raceCount, int winningRaceCount, int lostRaceCount, int cancelledRaceCount,
                                          long coins)
    {
    }

    void IAnalyticsManager.TrackCloseLostAWBetsEvent (ISportEventKey eventKey, IEnumerable<string> betIds, float price, string currency, int quantity, string purchaseId, string playerId)
    {

    }

    void IAnalyticsManager.TrackCloseAWStageEvent (long delay, int stageNumber,
                                           bool isWinning, int raceCount, int winningRaceCount, 
                                           int lostRaceCount, int cancelledRaceCount,
                                           long coins)
    {

    }

    void IAnalyticsManager.TrackRestartAWGameEvent(long delay, int stageNumber,
                                           bool isWinning, int raceCount, int winningRaceCount, 
                                           int lostRaceCount, int cancelledRaceCount,
                                           long coins)
    {

    }

    /// <summary>
    /// Vector2 is a struct, so each caller receives its own copy of the 300 by 20 size.
    /// </summary>
    Vector2 IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

    /// <summary>
    /// Draws nothing whatever viewport is passed, so the panel stays empty.
    /// </summary>
    void IGuiDebug.UpdateGui (Rect viewport)
    {

    }
  }
}
