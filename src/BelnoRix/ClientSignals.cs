/*
 * Declares the strange signals that carry requests to the client, with typed payloads that
 * commands receive. Most carry a pair of callbacks: a success Action, sometimes with a result
 * value, and an Action<IHttpError> for failures. Request data, keys or flags come before or after
 * that pair. Signals without type parameters carry nothing. InitClientSignal's two parameters have
 * the same types as InitClientCommand's injected OnSuccess and OnError properties.
 */
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
    public class BindClientSignal : Signal  {}

    public class BindClientStubSignal : Signal { }

    public class InitClientSignal : Signal<Action, Action<IHttpError>> { }

    public class LoginSignal : Signal { }

    public class LogoutSignal : Signal { }

    public class CollectBonusSignal : Signal<long, Action, Action<IHttpError>> { }

    public class CollectWelcomeBonusSignal : Signal<long, Action, Action<IHttpError>> { }

    public class CollectLikeBonusSignal : Signal<Action, Action<IHttpError>> { }

    public class UpdateConstantsSignal : Signal<Action<long>, Action<IHttpError>> { }

    /// <summary>
    /// Loading one competitor yields a single string, while LoadRaceCompetitorsInfoSignal yields a
    /// string per competitor key of the race.
    /// </summary>
    public class LoadCompetitorInfoSignal : Signal<ISportEventItemKey, Action<string>, Action<IHttpError>> { }

    public class LoadRaceInfoSignal : Signal<ISportEventKey, Action<string>, Action<IHttpError>> { }

    public class LoadRaceCompetitorsInfoSignal : Signal<ISportEventKey, Action<IDictionary<ISportEventItemKey, string>>, Action<IHttpError>> { }

    /// <summary>
    /// Both coin signals return a long through their success callback, alongside an error callback.
    /// </summary>
    public class AddCoinsSignal : Signal<AddCoinsRequestData, Action<long>, Action<IHttpError>> { }

    public class AddMoneyBoxCoinsSignal : Signal<PurchaseRequestData, Action<long>, Action<IHttpError>> { }

    /// <summary>
    /// The bet signals report their outcome through one PlaceBetResult callback and have no
    /// separate error callback; the in-play variant below has both.
    /// </summary>
    public class PlaceBetSignal : Signal<BetRequestData, int, Action<PlaceBetResult>> { }
                                                            
    public class PlaceBingoBetSignal : Signal<BingoBetRequestData, int, Action<PlaceBetResult>> { }
                                                            
    public class PlaceAWBetSignal : Signal<BetRequestData, int, Action<PlaceBetResult>> { }

    public class PlaceInPlayRndBetSignal : Signal<InPlayRndBetRequestData, int, Action<PlaceBetResult>, Action<IHttpError>> { }

    /// <summary>
    /// Closing bets takes the bet type and the records to close, then the usual success and error
    /// callbacks.
    /// </summary>
    public class CloseBetsSignal : Signal<BetType, IEnumerable<BetRecord.Info>, Action, Action<IHttpError>> { }

    public class CloseAWStageSignal : Signal<Action, Action<IHttpError>> { }

	public class RestartAWGameSignal : Signal<Action, Action<IHttpError>> { }

    public class CloseLostBingoBetsSignal : Signal<CloseLostBetsRequestData, Action, Action<IHttpError>> { }

    public class CloseLostAWBetsSignal : Signal<CloseLostBetsRequestData, Action, Action<IHttpError>> { }

    public class LevelUpSignal : Signal { }

    /// <summary>
    /// The update signals put a bool after their callbacks, while UpdateCompetitorsSignal instead
    /// ends with a BetType.
    /// </summary>
    public class UpdateAWDataSignal : Signal<Action, Action<IHttpError>, bool> { }

    public class UpdateRacesSignal : Signal<IEnumerable<SportEventType>, Action, Action<IHttpError>, bool> { }

    public class UpdateBingoCardsSignal : Signal<Action, Action<IHttpError>, bool> { }

    public class UpdateCompetitorsSignal : Signal<ISportEventKey, Action, Action<IHttpError>, BetType> { }

    public class UpdateJackpotEventsSignal : Signal<Action, Action<IHttpError>> { }

    public class RegisterNotificationsTokenSignal : Signal<string, Action, Action<IHttpError>> { }

    public class UnregisterNotificationsTokenSignal : Signal<Action, Action<IHttpError>> { }
    
    public class GetMoneyBoxCoinCountSignal : Signal<Action<long>, Action<IHttpError>> { }

    public class GetDealOfTheDayDetailsSignal : Signal<Action<DealOfTheDayDetailsData>, Action<IHttpError>> { }

	/// <summary>
	/// The success callback hands back an ILiveOddsProvider rather than a plain completion.
	/// </summary>
	public class CreateLiveOddsConnectionSignal : Signal<Action<ILiveOddsProvider>, Action<IHttpError>> { }
}
