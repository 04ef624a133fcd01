/*
 * Maps a race together with its bets to a RaceViewState through GetState.
 */
using System.Collections.Generic;

namespace BelnoRix.Gui
{
    public interface IRaceViewStateResolver
    {
        RaceViewState GetState(IRaceInfo raceInfo, IEnumerable<BetRecord.Info> bets);
    }
}
