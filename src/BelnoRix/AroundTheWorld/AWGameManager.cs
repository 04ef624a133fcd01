// The game's own Around the World game rules (missing from the sources), written from AWLocationPinManager's use.
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Tutorial;
using UnityLibrary.Network;

namespace BelnoRix.AroundTheWorld
{
	public static class AWGameManager
	{
		/// <summary>
		/// As for the lobby and bingo: the tutorial enables every race. Otherwise a race is enabled
		/// while it is waiting and either still in the future or from a live-betting provider, or
		/// while the player holds an unclosed AW bet on it; and it needs a racecourse scene unless
		/// it is a greyhound, trotting or jumps race or the build is a debug build.
		/// </summary>
		public static bool IsRaceEnabled(IRaceInfo r, IEnumerable<BetRecord.Info> bets, RacecourseContextsManager racecourseContextsManager, IDateTimeProvider dateTimeProvider, Constants constants)
		{
			if (SimpleTutorialController.isStarted)
			{
				return true;
			}

			if (r == null || bets == null || racecourseContextsManager == null || dateTimeProvider == null || constants == null)
			{
				return false;
			}

			var isOpen = r.RaceStatus == RaceStatus.Waiting
				&& (r.StartTime > dateTimeProvider.UtcNow || constants.LiveBettingProviderIds.Contains(r.EventKey.ProviderId));
			var hasOpenBet = bets.Any(b => b.IsPlacedOnRace(r.EventKey, BetType.AroundTheWorld) && b.BetStatus != BetStatus.Closed);
			var hasScene = DebugManager.IsDebugBuild || racecourseContextsManager.ContainsRacecourseSceneInfo(r)
				|| r.SportEventType == SportEventType.Greyhounds || r.SportEventType == SportEventType.Trotting || r.SportEventType == SportEventType.Jumping;

			return (isOpen || hasOpenBet) && hasScene;
		}
	}
}
