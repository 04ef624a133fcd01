// The missing other part of the game's offline client BelnoRixClientStub: the IBelnoRixClient calls
// the present part lacks, each answered from the stub's own data (test data template, tables, request).
namespace BelnoRix.Networking
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityLibrary.Additions;
	using UnityLibrary.Debuging;
	using UnityLibrary.Network;
	using UnityLibrary.Serialization;
	using UnityLibrary.SocialService;

	public partial class BelnoRixClientStub
	{
		/// <summary>
		/// Reads source in one transaction, as the present part does, and returns whether it committed.
		/// </summary>
		private bool Read(string source, Func<IControlledDataSerializer, bool> read)
		{
			IDataSerializeTransaction transaction;
			IControlledDataSerializer dataSerializer;
			var bResult = this.BeginReadingTransaction(source, out transaction, out dataSerializer);
			bResult = bResult && read(dataSerializer);
			return this.EndReadingTransaction(dataSerializer, transaction, bResult);
		}

		/// <summary>
		/// Reloads the player from the template the way Login does, keeping its id, level and
		/// experience and confirming the given coins.
		/// </summary>
		private bool LoadPlayer(long coins)
		{
			int currentDate, currentTime;
			DataSerializableHelper.DateTimeToSecIntPair(DateTime.UtcNow, out currentDate, out currentTime);
			return this.Read(
				this.data
					.Replace("{RACESTATUS}", ((int)this.tutorialRaceStatus).ToString())
					.Replace("{CURRENTDATE}", currentDate.ToString("00000000"))
					.Replace("{CURRENTTIME}", currentTime.ToString("000000"))
					.Replace("{PLAYERID}", this.player.Id)
					.Replace("{PLAYERCOINS}", coins.ToString())
					.Replace("{PLAYERLEVEL}", this.player.Level.ToString())
					.Replace("{PLAYEREXP}", this.player.Experience.ToString()),
				s => this.UpdatePlayer(s, s));
		}

		/// <summary>
		/// The player credits a bonus as a pending transaction before asking, so TotalCoins already
		/// holds it; loading that sum as the confirmed coins keeps the bonus once the credit commits.
		/// </summary>
		void IBelnoRixClient.CollectBonus(Action onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(this.LoadPlayer(this.player.TotalCoins), "CollectBonus", this.data, onSuccess, onError, null);
		}

		void IBelnoRixClient.CollectWelcomeBonus(Action onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(this.LoadPlayer(this.player.TotalCoins), "CollectWelcomeBonus", this.data, onSuccess, onError, null);
		}

		/// <summary>
		/// Race preview and runner comment texts are built from the records; a record without its
		/// "preview"/"comment" flag, or a missing one, gives an empty text.
		/// </summary>
		private string RaceText(ISportEventKey eventKey)
		{
			var race = eventKey != null && eventKey.IsValid ? this.Tables.GetRecord<IRaceInfo>(eventKey) : null;
			return race != null && race.HasInfo ? string.Format("{0}: {1}m, {2} runners", race.Name, race.Distance, race.RunnerCount) : string.Empty;
		}

		private string CompetitorText(ISportEventItemKey competitorKey)
		{
			var competitor = competitorKey != null ? this.Tables.GetRecord<ICompetitorInfo>(competitorKey) : null;
			return competitor != null && competitor.HasInfo
				? string.Format("{0}. {1}, {2}/{3}", competitor.Number, competitor.Name, competitor.WinNumerator, competitor.WinDenominator)
				: string.Empty;
		}

		void IBelnoRixClient.LoadCompetitorInfo(ISportEventItemKey competitorId, Action<string> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, this.CompetitorText(competitorId));
		}

		void IBelnoRixClient.LoadRaceInfo(ISportEventKey eventKey, Action<string> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, this.RaceText(eventKey));
		}

		/// <summary>
		/// Maps every runner of the race to its text; an unknown race gives null, as the live client does.
		/// </summary>
		void IBelnoRixClient.LoadRaceCompetitorsInfo(ISportEventKey eventKey, Action<IDictionary<ISportEventItemKey, string>> onSuccess, Action<IHttpError> onError)
		{
			var race = eventKey != null && eventKey.IsValid ? this.Tables.GetRecord<IRaceInfo>(eventKey) : null;
			EventSender.SendEvent(onSuccess, race != null ? race.CompetitorKeys.Distinct().ToDictionary(k => k, this.CompetitorText) as IDictionary<ISportEventItemKey, string> : null);
		}

		/// <summary>
		/// Bingo and world-tour bets carry the same items as a lobby bet and are settled by PlaceBet's rule.
		/// </summary>
		void IBelnoRixClient.PlaceBingoBet(BingoBetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			((IBelnoRixClient)this).PlaceBet(bet, onSuccess, onError);
		}

		void IBelnoRixClient.PlaceAroundTheWorldBet(BetRequestData bet, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			((IBelnoRixClient)this).PlaceBet(bet, onSuccess, onError);
		}

		/// <summary>
		/// The random in-play bet puts the stake on a randomly drawn runner of the race at its win
		/// odds and is settled by PlaceBet's rule; with no race or runner the bet has no item, so
		/// PlaceBet fails it.
		/// </summary>
		void IBelnoRixClient.PlaceInPlayRndBet(InPlayRndBetRequestData iprBetRequestData, Action<PlaceBetResult> onSuccess, Action<IHttpError> onError)
		{
			var bet = new BetRequestData(iprBetRequestData.EventKey, iprBetRequestData.BetType);
			var race = this.Tables.GetRecord<IRaceInfo>(iprBetRequestData.EventKey);
			var runners = race == null ? new List<ICompetitorInfo>() : race.CompetitorKeys
				.Select(k => this.Tables.GetRecord<ICompetitorInfo>(k))
				.Where(c => c != null && c.Status == CompetitorStatus.Runner)
				.ToList();
			if (runners.Any())
			{
				var runner = runners[UnityEngine.Random.Range(0, runners.Count)];
				bet.AddBetData(runner.Key, runner.WinNumerator, runner.WinDenominator, iprBetRequestData.Stake);
			}

			((IBelnoRixClient)this).PlaceBet(bet, onSuccess, onError);
		}

		/// <summary>
		/// Offline every purchase is granted: the bought amount is handed back and the command adds it.
		/// </summary>
		private void Purchase(string command, PurchaseRequestData request, Action<long> onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(request != null, command, request, () => EventSender.SendEvent(onSuccess, request.CoinAmount), onError, null);
		}

		void IBelnoRixClient.AddCoins(AddCoinsRequestData addCoinsRequestData, Action<long> onSuccess, Action<IHttpError> onError)
		{
			this.Purchase("AddCoins", addCoinsRequestData, onSuccess, onError);
		}

		void IBelnoRixClient.AddMoneyBoxCoins(PurchaseRequestData purchaseRequestData, Action<long> onSuccess, Action<IHttpError> onError)
		{
			this.Purchase("AddMoneyBoxCoins", purchaseRequestData, onSuccess, onError);
		}

		/// <summary>
		/// The listed lost bets are closed; for bingo the event is also closed on the cards, as the
		/// live client does. A null request fails.
		/// </summary>
		private void CloseLostBets(string command, CloseLostBetsRequestData request, BetType betType, Action onSuccess, Action<IHttpError> onError)
		{
			if (request != null)
			{
				if (betType == BetType.Bingo)
				{
					this.bingoCards.CloseSportEvents(
						new[] { request.SportEventKey },
						this.bets.Data.Where(b => b.BetStatus != BetStatus.Closed && b.BetType == betType).Select(b => b.EventKey));
				}

				this.bets.CloseBets(request.BetIds);
			}

			this.SendEvent(request != null, command, request, onSuccess, onError, null);
		}

		void IBelnoRixClient.CloseLostBingoBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError)
		{
			this.CloseLostBets("CloseLostBingoBets", closeLostBetsRequestData, BetType.Bingo, onSuccess, onError);
		}

		void IBelnoRixClient.CloseLostAWBets(CloseLostBetsRequestData closeLostBetsRequestData, Action onSuccess, Action<IHttpError> onError)
		{
			this.CloseLostBets("CloseLostAWBets", closeLostBetsRequestData, BetType.AroundTheWorld, onSuccess, onError);
		}

		/// <summary>
		/// The constants are local to the stub, so their current version is reported.
		/// </summary>
		void IBelnoRixClient.UpdateConstants(Action<long> onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(this.constants != null, "UpdateConstants", this.constants, () => EventSender.SendEvent(onSuccess, this.constants.Version), onError, null);
		}

		/// <summary>
		/// Offline the stub's own player is the only one ranked, so it is the single leader, in first
		/// place, with its score for the named board; an unknown board gives null.
		/// </summary>
		private IUser[] Leaders(string myUserId, string scoreParameterName)
		{
			var won = this.bets.Data.Where(b => b.BetStatus == BetStatus.Won);
			UserScoreResponseData me = scoreParameterName switch
			{
				Constants.LeadersScoreParameterName => new LeaderResponseData { level = (int)this.player.Level },
				Constants.WinLeadersScoreParameterName => new WinLeaderResponseData { winCount = won.Count(), betCount = this.bets.Count },
				Constants.BingoLeadersScoreParameterName => new BingoLeaderResponseData { bingoWins = won.Count(b => b.BetType == BetType.Bingo) },
				Constants.AWLeadersScoreParameterName => new AWLeaderResponseData { score = (int)((IAWData)this.awData).TotalScore, stage = ((IAWData)this.awData).CurrentStage },
				_ => null
			};
			if (me == null)
			{
				return null;
			}

			me.id = myUserId;
			me.InitScores(new UnityKeyValuePair<string, string>("place", "1"));
			return new IUser[] { me };
		}

		void IBelnoRixClient.GetLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, this.Leaders(myUserId, Constants.LeadersScoreParameterName));
		}

		void IBelnoRixClient.GetWinLeaders(string myUserId, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, this.Leaders(myUserId, Constants.WinLeadersScoreParameterName));
		}

		void IUserScoresService.GetLeders(string myUserId, string scoreParameterName, Action<IEnumerable<IUser>> onSuccess, Action<string> onError)
		{
			var leaders = this.Leaders(myUserId, scoreParameterName);
			if (leaders != null)
			{
				EventSender.SendEvent(onSuccess, (IEnumerable<IUser>)leaders);
			}
			else
			{
				EventSender.SendEvent(onError, string.Format("BelnoRixClientStub failed to get leaders due to '{0}' score parameter name is invalid", scoreParameterName));
			}
		}

		/// <summary>
		/// Offline there are no other players, so none of the friends has a score.
		/// </summary>
		void IBelnoRixClient.GetFriendsScores(IEnumerable<string> friendsSocialIdList, Action<IUser[]> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, new IUser[0]);
		}

		void IUserScoresService.GetUsers(IEnumerable<string> usersIdList, Action<IEnumerable<IUser>> onSuccess, Action<string> onError)
		{
			EventSender.SendEvent(onSuccess, (IEnumerable<IUser>)new IUser[0]);
		}

		/// <summary>
		/// The stub has no bingo cards: an empty card list is loaded into the table.
		/// </summary>
		void IBelnoRixClient.UpdateBingoCards(Action onSuccess, Action<IHttpError> onError, bool abortable)
		{
			const string source = "{\"data\":[]}";
			this.SendEvent(this.Read(source, s => this.UpdateBingoCards(s)), "UpdateBingoCards", source, onSuccess, onError, null);
		}

		/// <summary>
		/// The stub has no world tour: empty race, stage and history lists are loaded, and the game
		/// data keeps its defaults.
		/// </summary>
		void IBelnoRixClient.UpdateAWData(Action onSuccess, Action<IHttpError> onError, bool abortable)
		{
			const string source = "{\"events\":[],\"eventsByLevel\":[]}";
			this.SendEvent(this.Read(source, s => this.UpdateAWRacesData(s, s, s)), "UpdateAWData", source, onSuccess, onError, null);
		}

		/// <summary>
		/// Closing a stage or the game settles its world-tour bets, so they are closed here.
		/// </summary>
		private void CloseAW(string command, Action onSuccess, Action<IHttpError> onError)
		{
			this.bets.CloseBets(this.bets.Data.Where(b => b.BetType == BetType.AroundTheWorld).Select(b => b.Key).ToList());
			this.SendEvent(true, command, this.data, onSuccess, onError, null);
		}

		void IBelnoRixClient.CloseAWStage(Action onSuccess, Action<IHttpError> onError)
		{
			this.CloseAW("CloseAWStage", onSuccess, onError);
		}

		void IBelnoRixClient.CloseAWGame(Action onSuccess, Action<IHttpError> onError)
		{
			this.CloseAW("CloseAWGame", onSuccess, onError);
		}

		void IBelnoRixClient.RegisterNotificationsToken(string token, Action onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(true, "RegisterNotificationsToken", token, onSuccess, onError, null);
		}

		void IBelnoRixClient.UnregisterNotificationsToken(Action onSuccess, Action<IHttpError> onError)
		{
			this.SendEvent(true, "UnregisterNotificationsToken", null, onSuccess, onError, null);
		}

		/// <summary>
		/// Nothing feeds the money box offline, so it holds no coins.
		/// </summary>
		void IBelnoRixClient.GetMoneyBoxCoinCount(Action<long> onSuccess, Action<IHttpError> onError)
		{
			EventSender.SendEvent(onSuccess, 0L);
		}

		/// <summary>
		/// The deal offers the first coin pack ("-1" when there is none) at the constants' multiplier,
		/// for the seconds left until the player's deal end time (the duration is in seconds).
		/// </summary>
		void IBelnoRixClient.GetDealOfTheDayDetails(Action<DealOfTheDayDetailsData> onSuccess, Action<IHttpError> onError)
		{
			var pack = this.Tables.GetRecords<CoinPackRecord.Info>().FirstOrDefault();
			var seconds = Math.Max(0d, (this.player.DealOfTheDayEndTime - DateTime.UtcNow).TotalSeconds);
			EventSender.SendEvent(onSuccess, new DealOfTheDayDetailsData(pack != null ? pack.Key : "-1", (uint)this.constants.DealOfTheDayMultiplier, (uint)seconds));
		}

		/// <summary>
		/// Hands back a provider replaying the constants' fake live odds, opened first as the live
		/// client does.
		/// </summary>
		void IBelnoRixClient.CreateLiveOddsConnection(Action<ILiveOddsProvider> onSuccess, Action<IHttpError> onError)
		{
			var record = this.Tables.GetTable<ConstantsTable>().Data.FirstOrDefault();
			var provider = new LiveOddsProviderStub(record != null && record.LiveOddsFakeData != null ? record.LiveOddsFakeData.text : string.Empty);
			provider.Open(
				() => EventSender.SendEvent(onSuccess, (ILiveOddsProvider)provider),
				e => EventSender.SendEvent(onError, (IHttpError)new HttpError(e)));
		}
	}
}
