/*
 * Shared flow for ending an AW stage or game. ExecuteCommand checks the connection and that the
 * current AW data can be restarted, works out the coins the bets should pay, then calls the
 * subclass's Command. When Command succeeds, it tracks the pre-refresh data and dispatches
 * UpdateAWDataSignal to refresh. Only after the refresh succeeds does it credit the coins and
 * notify OnSuccess; any failure goes to OnError. Subclasses supply DebugName and Command and may
 * extend Track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using BelnoRix.Networking;

namespace BelnoRix
{
	public abstract class ColoseAWCommandBase : ClientCommand
	{
		[Inject]
		public IAWData Data { get; private set; }

		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public UpdateAWDataSignal UpdateAWDataSignal { get; private set; }
		
		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		protected abstract string DebugName { get; }

		/// <summary>
		/// Implementations must invoke one of the two callbacks when the request ends, because this
		/// command is released only inside them.
		/// </summary>
		protected abstract void Command(Action onSuccess, Action<IHttpError> onError);

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
				return false;

			// When Data is null or its summary forbids a restart, the warning names the summary
			// and the command does not start.
			if (Data == null || !Data.Summary.CanBeRestarted)
			{
				Debug.LogWarningFormat("{0} : Cannot collect winnings for current stage due to: '{1}'", DebugName, Data != null ? Data.Summary.ToString() : "null");
				return false;
			}

			Retain();
			double coinsAmount;
			var betDataList = CloseBetsClientCommand.GetTrackBetDataList(Data.Bets, Tables, out coinsAmount);
			var betsEstimatedWin = OddsHelper.RoundCoinsToInt(coinsAmount);
			// The server's CurrentStageWinning takes precedence over the local estimate. Example:
			// the bets estimate 120 coins and the stage winning is 125, so 125 is credited after a
			// warning.
			if (betsEstimatedWin != Data.CurrentStageWinning)
			{
				Debug.LogWarningFormat("{0} received {1} current stage winning coins but bets has {2} coins", DebugName, betsEstimatedWin, Data.CurrentStageWinning);
				betsEstimatedWin = Data.CurrentStageWinning;
			}

			Command(
				() => 
				{
					// Tracking reads the closed stage's Data, before the refresh.
					Track(Data, betDataList);
					// Data is refreshed before coins are credited;
					// shouldResendRequest: true asks the update to resend its request.
					UpdateAWDataSignal.Dispatch(
						() =>
						{
							// Coins are credited only when the amount is positive, through a
							// transaction that is opened and committed at once.
							if (betsEstimatedWin > 0)
							{
								var trId = Player.AddCoinsTransaction(betsEstimatedWin, PlayerCoinsSource.BetsClose);
								Player.CommitAddCoinsTransaction(trId);
							}
							EventSender.SendEvent(OnSuccess);
							Release();
						}
						, (e) =>
						{ 
							EventSender.SendEvent(OnError, e);
							Release();
						}
						, true
						);
				}
				, (error) => 
				{
					EventSender.SendEvent(OnError, error);
					Release();
				}
				);
			return true;
		}

		/// <summary>
		/// Sends one close-bet event per grouped bet; subclasses call this after their own stage or
		/// game event.
		/// </summary>
		protected virtual void Track(IAWData awData, IEnumerable<CloseBetsClientCommand.TrackBetData> bets)
		{
			if (AnalyticsManager == null || awData == null)
				return;

			if (bets == null || !bets.Any())
				return;

			foreach (var data in bets)
				AnalyticsManager.TrackCloseBetEvent(data.EventKey, data.BetType, data.BetStatus, OddsHelper.RoundCoinsToInt(data.CoinAmount), data.CompetitorCount);
		}
	}
}
