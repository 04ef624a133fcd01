/*
 * Declares a parameterless signal type with no members of its own.
 */
using strange.extensions.signal.impl;

namespace BelnoRix.Gui
{
    public class CheckForUpdatesSignal : Signal
    {
    }
}
