/*
 * Places an in-play bet from IprBetRequestData and follows the same level-up and tracking steps as
 * the generic bet base, written out here because this class does not derive from it. Unlike that
 * base, a request failure goes to OnError rather than being reported to OnSuccess as an Undefined
 * result. A missing or disconnected client makes it return false without a request.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;

namespace BelnoRix
{
	public class PlaceInPlayRndBetClientCommand : ClientCommand
	{
		[Inject]
		public InPlayRndBetRequestData IprBetRequestData { get; set; }

		[Inject]
		public Action<PlaceBetResult> OnSuccess { get; set; }

		[Inject]
		public Action<IHttpError> OnError { get; set; }

		[Inject]
		public LevelUpSignal LevelUpSignal { get; set; }

		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		protected override bool ExecuteCommand()
		{
			if (BelnoRixClient == null || BelnoRixClient.State != ClientState.Connected)
			{
				return false;
			}
			
			Retain();
			// Level read before the request. A higher Player.Level in the result callback means
			// this bet caused a level-up.
			uint lvl = Player.Level;

			BelnoRixClient.PlaceInPlayRndBet(IprBetRequestData, (r) =>
			{
				// The level-up needs a Success result, a higher level and a bound level-up signal;
				// every successful bet is tracked.
				if (r == PlaceBetResult.Success && Player.Level > lvl && LevelUpSignal != null)
				{
					LevelUpSignal.Dispatch();
					TrackLevelUp(Player.Level);
				}
				if (r == PlaceBetResult.Success)
				{
					TrackBet(IprBetRequestData);
				}

				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, r);
				Release();
			}, (error) =>
			{
				UnityLibrary.Additions.EventSender.SendEvent(OnError, error);
				Release();
			});
			
			return true;
		}

		private void TrackBet(InPlayRndBetRequestData iprBetRequestData)
		{
			if (AnalyticsManager == null) return;
			// Tracks the request's single Stake value, rather than summing per-item stakes as the
			// generic bet tracking does.
			AnalyticsManager.TrackInPlayRndBetEvent(iprBetRequestData.EventKey, iprBetRequestData.BetType,
				iprBetRequestData.Stake);
		}

		private void TrackLevelUp(uint level)
		{
			if (AnalyticsManager == null) return;
			AnalyticsManager.TrackLevelUpEvent(level);
		}
	}
}
