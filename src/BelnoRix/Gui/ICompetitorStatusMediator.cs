/*
 * Mediator with a single Show call taking the competitor, runner count, a float stake, a win
 * multiplier and a flag to force the estimated win.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public interface ICompetitorStatusMediator
    {
        void Show(ICompetitorInfo competitorInfo, int runnerCount, float stake, int winMultiplier, bool forceShowEstWin);
    }
}
