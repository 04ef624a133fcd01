/*
 * Network client contract for the game server, layered on IClient, IUserScoresService and
 * IGuiDebug. Every method but Logout returns void and finishes through callbacks: onSuccess,
 * carrying any result, or onError with an IHttpError. The calls cover login, bonuses, race and
 * competitor info, bets of each kind, coins, leaderboards, notification tokens, jackpots, the
 * world tour and live odds.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.SocialService;
using UnityLibrary.Network;
using UnityLibrary.Debuging;
using BelnoRix;

namespace BelnoRix.Networking
{
    public interface IBelnoRixClient : IClient, IUserScoresService, IGuiDebug
    {
        LoginRequestData LoginRequest { get; }
        ServerInfo CurrentServerInfo { get; }
        bool HasApiConflict { get; }

        /// <summary>
        /// Takes a device id and a social id and passes a MobileServiceUser to onSuccess.
        /// </summary>
        void Login(string deviceId, string userSocialId, Action<MobileServiceUser> onSuccess, Action<IHttpError> onError);
        void Logout();

        void CollectBonus(Action onSuccess, Action<IHttpError> onError);
        void CollectWelcomeBonus(Action onSuccess, Action<IHttpError> onError);
        void CollectLikeBonus(Action onSuccess, Action<IHttpError> onError);

        // competitor
        void LoadCompetitorInfo(ISportEventItemKey competitorId, Action<string> onSuccess, Action<IHttpError> onError);

        // race
        void LoadRaceInfo(ISportEventKey eventKey, Action<string> onSuccess, Action<IHttpError> onError);
        /// <summary>
        /// Yields a map from each competitor's item key to a string, where LoadCompetitorInfo
        /// yields a single string.
        /// </summary>
        void LoadRaceCompetitorsInfo(ISportEventKey eventKey, Action<IDictionary<ISportEventItemKey, string>> onSuccess, Action<IHttpError> onError);

        // bet
        void PlaceBet(BetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError);
        /// <summary>
        /// Bingo and in-play bets use their own request types, while PlaceAroundTheWorldBet reuses
        /// BetRequestData like PlaceBet; all four report a PlaceBetResult.
        /// </summary>
        void PlaceBingoBet(BingoBetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError);
        void PlaceAroundTheWorldBet(BetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError);
        void PlaceInPlayRndBet(InPlayRndBetRequestData iprBetRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError);

        // coins
        void AddCoins(AddCoinsRequestData addCoinsRequestData, Action<long> onSuccess, Action<IHttpError> onError);
        /// <summary>
        /// Both coin calls pass a long to onSuccess; the signature does not name what it holds.
        /// </summary>
        void AddMoneyBoxCoins(PurchaseRequestData purchaseRequestData, Action<long> onSuccess, Action<IHttpError> onError);
        /// <summary>
        /// Bet ids are grouped as string lists per event key, for one bet type per call.
        /// </summary>
        void CloseBets(BetType betType, IDictionary<ISportEventKey, IList<string>> betsMap, Action onSuccess, Action<IHttpError> onError);
        /// <summary>
        /// Lost bingo bets and lost world-tour bets close through separate calls that share
        /// CloseLostBetsRequestData.
        /// </summary>
        void CloseLostBingoBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError);
        void CloseLostAWBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError);

        // common updates
        void UpdateConstants(Action<long> onSuccess, Action<IHttpError> onError);
        void UpdateRacecourseContexts(Action onSuccess, Action<IHttpError> onError);

        // leader boards
        void GetLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError);
        void GetWinLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError);

        // friends
        void GetFriendsScores(IEnumerable<string> friendsSocialIdList, Action<IUser[]> onSuccess, Action<IHttpError> onError);

        // race updates
        void UpdateRaces(IEnumerable<SportEventType> sportEventTypes, IDateTimeProvider dateTimeProvider, Action onSuccess, Action<IHttpError> onError, bool abortable);
        /// <summary>
        /// Like UpdateRaces, these update calls take an abortable flag last; UpdateCompetitors also
        /// takes one event key and the bet type.
        /// </summary>
        void UpdateBingoCards(Action onSuccess, Action<IHttpError> onError, bool abortable);
        void UpdateCompetitors(ISportEventKey eventKey, Action onSuccess, Action<IHttpError> onError, bool abortable, BetType betType);

        void RegisterNotificationsToken(string token, Action onSuccess, Action<IHttpError> onError);
        void UnregisterNotificationsToken(Action onSuccess, Action<IHttpError> onError);

        void GetMoneyBoxCoinCount(Action<long> onSuccess, Action<IHttpError> onError);
        void GetDealOfTheDayDetails(Action<DealOfTheDayDetailsData> onSuccess, Action<IHttpError> onError);

        void UpdateJackpotEvents(Action onSuccess, Action<IHttpError> onError);

        // world tour updates
        void UpdateAWData(Action onSuccess, Action<IHttpError> onError, bool abortable);
        /// <summary>
        /// Closing a world-tour stage and closing the whole game are separate calls with no
        /// payload.
        /// </summary>
        void CloseAWStage(Action onSuccess, Action<IHttpError> onError);
        void CloseAWGame(Action onSuccess, Action<IHttpError> onError);

        /// <summary>
        /// Hands back an ILiveOddsProvider, whose Activate then ties it to one event key.
        /// </summary>
        void CreateLiveOddsConnection(Action<ILiveOddsProvider> onSuccess, Action<IHttpError> onError);
    }
}
