/*
 * Contract for the earth view: Show displays it, and two events each hand over a set of races for
 * a clicked pin, one of them for pins marked as having a bet.
 */
using System;
using System.Collections.Generic;

namespace BelnoRix.AroundTheWorld
{
    public interface IAWEarthController
    {
        void Show();
        event Action<IEnumerable<IRaceInfo>> PinClicked;
        event Action<IEnumerable<IRaceInfo>> PinWithBetClicked;
    }
}
