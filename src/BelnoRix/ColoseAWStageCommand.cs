/*
 * Ends the current AW stage through CloseAWStage, using the base class's restart check and coin
 * crediting. Before the per-bet events, it reports the stage's duration and race counts.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using BelnoRix.Networking;

namespace BelnoRix
{
	public class ColoseAWStageCommand : ColoseAWCommandBase
	{
		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }
		
		protected override string DebugName { get { return "ColoseAWStageCommand"; }}

		protected override void Command(Action onSuccess, Action<IHttpError> onError)
		{
			// Holds the command for its own request and releases it before invoking the base
			// callback.
			Retain();
			BelnoRixClient.CloseAWStage(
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

			// Duration is whole seconds since StageStartTime, truncated: 90.7 seconds gives 90.
			AnalyticsManager.TrackCloseAWStageEvent((long)(DateTimeProvider.UtcNow - awData.StageStartTime).TotalSeconds
				, awData.CurrentStage, awData.Summary.IsStageComplete
				, awData.RaceCount, awData.WinningRaceCount, awData.LostRaceCount, awData.CancelledRaceCount
				, awData.CurrentStageWinning);

			base.Track(awData, bets);
		}

	}
}
