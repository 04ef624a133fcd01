/*
 * Collects the welcome bonus, notifies OnSuccess and then tracks the injected CoinAmount as a
 * welcome event, since the server callback returns no amount. Errors go only to OnError. It sends
 * nothing and returns false if the client is absent or not connected.
 */
using System;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class CollectWelcomeBonusCommand: ClientCommand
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
			BelnoRixClient.CollectWelcomeBonus(() =>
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
			AnalyticsManager.TrackCollectCollectWelcomeEvent(coins);

		}
	}
}
