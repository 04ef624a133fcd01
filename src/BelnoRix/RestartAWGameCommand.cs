/*
 * Ends the whole AW game through CloseAWGame, using the base class's restart check and coin
 * crediting. Before the per-bet events, it reports the game's duration and total winnings.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using BelnoRix.Networking;

namespace BelnoRix
{
	public class RestartAWGameCommand : ColoseAWCommandBase
	{
		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }

		protected override string DebugName { get { return "ColoseAWGameCommand"; } }

		protected override void Command(Action onSuccess, Action<IHttpError> onError)
		{
			// Holds the command for its own request and releases it before forwarding to the base
			// callback.
			Retain();
			BelnoRixClient.CloseAWGame(
				() => 
				{
					Release();
					EventSender.SendEvent(onSuccess);
				}
				, (e) => 
				{
					Release();
					EventSender.SendEvent(onError, e);
				}
				);
		}

		protected override void Track(IAWData awData, IEnumerable<CloseBetsClientCommand.TrackBetData> bets)
		{
			if (AnalyticsManager == null || awData == null)
				return;

			// Duration is whole seconds since GameStartTime, truncated toward zero.
			AnalyticsManager.TrackRestartAWGameEvent((long)(DateTimeProvider.UtcNow - awData.GameStartTime).TotalSeconds
				, awData.CurrentStage, awData.Summary.IsStageComplete
				, awData.RaceCount, awData.WinningRaceCount, awData.LostRaceCount, awData.CancelledRaceCount
				, awData.TotalWinnig);

			base.Track(awData, bets);
		}

	}
}
