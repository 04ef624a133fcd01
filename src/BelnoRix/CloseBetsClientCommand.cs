/*
 * Closes a player's bets on the server and credits the coins they return. ExecuteCommand first
 * folds the bets through GetTrackBetDataList, which groups them per race and bet type, picks one
 * result status per group, and sums refunds for cancelled bets and estimated payouts for won ones.
 * It then opens a pending coin transaction for the rounded total and sends the bet keys grouped by
 * event. On success it commits the transaction, credits the coins, notifies OnSuccess and reports
 * one analytics event per group; on error it rolls the transaction back. The AW close commands
 * reuse the static helpers.
 */
using BelnoRix.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using UnityLibrary.Tables;
using UnityLibrary.Analytics;

namespace BelnoRix
{
	public class CloseBetsClientCommand : ClientCommand
	{
		/// <summary>
		/// One analytics row per race and bet type: CompetitorCount counts the bets folded into it,
		/// and CoinAmount sums their refunds and estimated wins.
		/// </summary>
		public class TrackBetData
		{
			public TrackBetData(ISportEventKey eventKey, BetType betType, BetStatus betStatus, double coinAmount)
			{
				EventKey = eventKey;
				BetType = betType;
				BetStatus = betStatus;
				CompetitorCount = 1;
				CoinAmount = coinAmount;
			}

			public ISportEventKey EventKey { get; private set; }
			public BetType BetType { get; set; }
			public BetStatus BetStatus { get; set; }
			public int CompetitorCount { get; set; }
			public double CoinAmount { get; set; }
		}

		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public BetType BetType { get; set; }

		[Inject]
		public IEnumerable<BetRecord.Info> Bets { get; set; }

		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }
		
		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		/// <summary>
		/// Resolves each key to its bet record, drops keys that have no record, and hands the rest
		/// to the record overload; coinsAmount is that overload's total.
		/// </summary>
		public static IEnumerable<TrackBetData> GetTrackBetDataList(IEnumerable<string> bets, IHPTablesManager tables, out double coinsAmount)
		{
			var list = new List<BetRecord.Info>(bets.Count());
			foreach (var key in bets)
			{
				var record = tables.GetRecord<BetRecord.Info>(key);
				if (record != null)
					list.Add(record);
			}
			return GetTrackBetDataList(list, tables, out coinsAmount);
		}

		public static IEnumerable<TrackBetData> GetTrackBetDataList(IEnumerable<BetRecord.Info> bets, IHPTablesManager tables, out double coinsAmount)
		{
			List<TrackBetData> dataList = new List<TrackBetData>();
			List<ISportEventKey> jackpotEvents = null;
			coinsAmount = 0;
			foreach (var bet in bets)
			{
				if (bet == null)
					continue;

				// A bet joins the first entry for which IsPlacedOnRace holds, tested with the
				// entry's event key and the bet's own type. With no match, the bet starts a new
				// entry with CompetitorCount 1 and zero coins.
				TrackBetData data = dataList.FirstOrDefault(d => bet.IsPlacedOnRace(d.EventKey, bet.BetType));
				if (data == null)
				{
					data = new TrackBetData(bet.EventKey, bet.BetType, bet.BetStatus, 0);
					dataList.Add(data);
				}
				else
				{
					data.CompetitorCount += 1;
				}

				// The entry keeps the strongest status seen: Won beats Lost, Lost beats Cancelled,
				// and Cancelled beats any other status. Example: Cancelled, then Lost, then Won
				// bets on one race leave Won; Won followed by Cancelled stays Won.
				if (bet.BetStatus != data.BetStatus)
				{
					if (bet.BetStatus == BetStatus.Won)
					{
						data.BetStatus = bet.BetStatus;
					}
					else if (bet.BetStatus == BetStatus.Lost && data.BetStatus != BetStatus.Won)
					{
						data.BetStatus = bet.BetStatus;
					}
					else if (bet.BetStatus == BetStatus.Cancelled && data.BetStatus != BetStatus.Won && data.BetStatus != BetStatus.Lost)
					{
						data.BetStatus = bet.BetStatus;
					}
				}

				// Cancelled stakes count in full as refunds; lost bets add nothing.
				if (bet.BetStatus == BetStatus.Cancelled)
				{
					coinsAmount += bet.Amount;
					data.CoinAmount += bet.Amount;
				}
				else if (bet.BetStatus == BetStatus.Won)
				{
					// A won bet whose race has no record adds nothing; otherwise its estimated
					// place win uses the race's runner count.
					var raceRecord = tables.GetRecord<IRaceInfo>(bet.EventKey);
					if (raceRecord != null)
					{
						var betEstimatedWin = OddsHelper.GetEstimatedPlaceWin(bet.WinNumerator, bet.WinDenominator, bet.PlaceNumerator, bet.PlaceDenominator, (float)bet.Amount, bet.WinMultiplier, raceRecord.RunnerCount);
						// jackpotEvents is created on the first jackpot, so each event's payoff is
						// added once for the whole list, to the first won bet on it. Example: two
						// won bets estimated at 10 and 15 on a race with payoff 100 give 10 + 100
						// + 15 = 125.
						if (raceRecord.JackpotInfo != null
							&& raceRecord.JackpotInfo.Payoff > 0
							&& (jackpotEvents == null || !jackpotEvents.Contains(raceRecord.EventKey)) 
							)
						{
							if (jackpotEvents == null) jackpotEvents = new List<ISportEventKey>();
							jackpotEvents.Add(raceRecord.EventKey);
							betEstimatedWin += raceRecord.JackpotInfo.Payoff;
						}
						coinsAmount += betEstimatedWin;
						data.CoinAmount += betEstimatedWin;
					}
				}
			}
			return dataList;
		}

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
				return false;

			// Paired with Release in both network callbacks below.
			Retain();
			if (Bets.Any())
			{
				double coinsAmount;
				var betDataList = GetTrackBetDataList(Bets, Tables, out coinsAmount);

				// The close request carries the bet keys grouped by their event key.
				var eventsBetIds = new Dictionary<ISportEventKey, IList<string>>();
				foreach (var bet in Bets)
				{
					IList<string> betIds;
					if (!eventsBetIds.TryGetValue(bet.EventKey, out betIds))
					{
						betIds = new List<string>();
						eventsBetIds.Add(bet.EventKey, betIds);
					}
					betIds.Add(bet.Key);
				}
				
				// -1 marks that no transaction was opened, which happens when the total is not
				// positive.
				var trId = -1;
				if (coinsAmount > 0)
				{
					trId = Player.AddCoinsTransaction(OddsHelper.RoundCoinsToInt(coinsAmount), PlayerCoinsSource.BetsClose);
				}

				BelnoRixClient.CloseBets(BetType
					, eventsBetIds
					, () =>
					{
						// AddCoins runs whether or not a transaction was committed, always with
						// the same rounded total.
						if (trId != -1)
						{
							Player.CommitAddCoinsTransaction(trId);
						}
						Player.AddCoins(OddsHelper.RoundCoinsToInt(coinsAmount));

						// OnSuccess is sent before tracking, and Release comes last so the command
						// stays alive through both.
						EventSender.SendEvent(OnSuccess);
						Track(betDataList);
						Release();
					}
					, (error) =>
					{
						// Rolling back the pending transaction keeps the coins from being
						// credited.
						if (trId != -1)
						{
							Player.RollbackAddCoinsTransaction(trId);
						}

						EventSender.SendEvent(OnError, error);
						Release();
					}
					);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sends one close-bet event per group, with the group's coins rounded; does nothing when
		/// there is no analytics manager or no group.
		/// </summary>
		private void Track(IEnumerable<TrackBetData> bets)
		{
			if (AnalyticsManager == null || bets == null || !bets.Any())
				return;

			foreach (var data in bets)
				AnalyticsManager.TrackCloseBetEvent(data.EventKey, data.BetType, data.BetStatus, OddsHelper.RoundCoinsToInt(data.CoinAmount), data.CompetitorCount);
		}

	}
}
