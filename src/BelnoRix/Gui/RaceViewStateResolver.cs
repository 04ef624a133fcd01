/*
 * Picks one display state for a race from its status and the bets placed on it. Rules are tested
 * in a fixed priority order, so the first match decides.
 */
using System.Linq;
using System.Collections.Generic;

namespace BelnoRix.Gui
{

    public class RaceViewStateResolver : IRaceViewStateResolver
    {

		#region IRaceViewStateResolver implementation
		RaceViewState IRaceViewStateResolver.GetState (IRaceInfo raceInfo, IEnumerable<BetRecord.Info> raceBets)
		{
			// A missing race or bet list yields Undefined instead of throwing.
			if (raceInfo == null || raceBets == null)
				return RaceViewState.Undefined;

			var newViewState = RaceViewState.Undefined;
			var raceStatus = raceInfo.RaceStatus;

			// Order matters here. A Finished race with one Won and one Lost bet resolves to
			// RaceWon, and any Waiting bet gives EstWin even after the race has finished.
			if (raceStatus == RaceStatus.NoOdds)
				newViewState = RaceViewState.NoOdds;
			else if (raceStatus == RaceStatus.Cancelled)
				newViewState = RaceViewState.RaceCancelled;
			else if (raceStatus == RaceStatus.Waiting && !raceBets.Any ())
				newViewState = RaceViewState.CanBet;
			else if (raceBets.Any (bet => bet.BetStatus == BetStatus.Waiting) ||
			         (raceBets.Any (bet => bet.IsClosable) &&
			          (raceStatus == RaceStatus.Waiting ||
			           raceStatus == RaceStatus.Live ||
			           raceStatus == RaceStatus.Started)))
				newViewState = RaceViewState.EstWin;
			else if (raceStatus == RaceStatus.Finished &&
			         raceBets.Any (bet => bet.BetStatus == BetStatus.Won))
				newViewState = RaceViewState.RaceWon;
			else if (raceStatus == RaceStatus.Finished &&
			         raceBets.Any (bet => bet.BetStatus == BetStatus.Lost))
				newViewState = RaceViewState.RaceLost;
			else if (raceBets.Any (bet => bet.BetStatus == BetStatus.Cancelled))
				newViewState = RaceViewState.BetCancelled;

			// A Finished race with no bets matches no rule and stays Undefined.
			return newViewState;
		}
		#endregion
    }
}
