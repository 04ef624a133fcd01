/*
 * Status view that is given its mediator and offers bet status by id, an estimated win as a double
 * with its multiplier, a cancelled state and Hide.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
    public interface ICompetitorStatusView
    {
        void Init(ICompetitorStatusMediator mediator);
        void ShowBetStatus(long betId, int runnerCount);
        void ShowEstWin(double sum, int multiplier);
        void ShowCancelled();
        void Hide();
    }
}
