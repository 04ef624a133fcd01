/*
 * Abstract contract for sport-specific competitor details, shown by competitor key or hidden by
 * the common competitor view.
 */
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
    public abstract class CompetitorViewConcrete : View
    {
        public abstract void Show(ISportEventItemKey competitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin);

        public abstract void Hide();
    }
}
