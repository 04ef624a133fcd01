/*
 * Signal whose listeners receive a selected AWLocation.
 */
using strange.extensions.signal.impl;

namespace BelnoRix.AroundTheWorld
{
    public class AWLocationSelectedSignal : Signal<AWLocation>
    {
    }
}
