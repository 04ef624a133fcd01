/*
 * Collects the bonus from the server, notifies OnSuccess and tracks a daily-bonus event.
 * CollectBonus's success callback carries no data, so the amount tracked is the injected
 * CoinAmount. Tracking is skipped when no analytics manager is injected, and a failure only
 * reaches OnError.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class CollectBonusClientCommand: ClientCommand
	{
		[Inject]
		public long CoinAmount { get; set;}

		[Inject]
		public Action OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			BelnoRixClient.CollectBonus(() =>
			                              {
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess);
				Track(this.CoinAmount);
				Release();
			}, (error) =>
			                              {
				UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
				Release();
			});
			
			return true;
		}

		private void Track(long coins)
		{
			if (AnalyticsManager == null) return;
			AnalyticsManager.TrackCollectDailyBonusEvent(coins);

		}
	}
}
