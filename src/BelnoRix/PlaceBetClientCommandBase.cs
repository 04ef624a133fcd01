/*
 * Places a bet of type T in a shared flow. After a connection check, the subclass's
 * PlaceBetCommand sends the request and this base reacts to the result. The player's level is read
 * before sending so that a rise can be seen afterwards, which fires LevelUpSignal and analytics.
 * Errors never reach the caller as errors, because OnSuccess always receives a PlaceBetResult, and
 * that result is Undefined when the request fails.
 */
using System;
using BelnoRix.Networking;
using UnityLibrary.Network;
using System.Linq;

namespace BelnoRix
{
	public abstract class PlaceBetClientCommandBase<T> : ClientCommand where T: BetRequestData
	{
		[Inject]
		public T Bet { get; set; }

		[Inject]
		public int MaxCompetitorCount { get; set; }

		[Inject]
		public Action<PlaceBetResult> OnSuccess { get; set; }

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
			// Level snapshot taken before the request. For example, 4 here and 5 in the result
			// callback takes the level-up path.
			uint lvl = Player.Level;

			PlaceBetCommand(Bet, (r) =>
			{
				// The level-up is dispatched and tracked only when the bet succeeded, the level rose
				// and a level-up signal is bound; every successful bet is tracked.
				if (r == PlaceBetResult.Success && Player.Level > lvl && LevelUpSignal != null)
				{
					LevelUpSignal.Dispatch();
					TrackLevelUp(Player.Level);
				}
				if (r == PlaceBetResult.Success)
				{
					TrackBet(Bet, MaxCompetitorCount);
				}
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, r);
				Release();
			}, (error) =>
			{
				// A failed request is reported as an Undefined result, so the caller unlocks.
				UnityLibrary.Additions.EventSender.SendEvent(OnSuccess, PlaceBetResult.Undefined);
				Release();
			});
			
			return true;
		}

		private void TrackBet(BetRequestData betRequestData, int maxCompetitorCount)
		{
			if (AnalyticsManager == null) return;
			// Stake is the sum over the non-null items, so items of 100, null and 50 give 150,
			// while Count() still reports 3 items.
			long stake = 0;
			foreach (var item in betRequestData.BetDataItems)
			{
				if (item != null) stake += item.Stake;
			}
			AnalyticsManager.TrackBetEvent(betRequestData.EventKey, betRequestData.BetType, stake, betRequestData.BetDataItems.Count(), maxCompetitorCount);
		}

		private void TrackLevelUp(uint level)
		{
			if (AnalyticsManager == null) return;
			AnalyticsManager.TrackLevelUpEvent(level);
		}

		/// <summary>
		/// Each bet kind implements this to call its matching client method. It must end by
		/// invoking one of the two callbacks, or Release never runs.
		/// </summary>
		protected abstract void PlaceBetCommand (T bet, Action<PlaceBetResult> onResult, Action<IHttpError> onError);
	}
}
