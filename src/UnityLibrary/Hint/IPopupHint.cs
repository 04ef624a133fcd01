/*
 * A popup hint that can be activated and deactivated, with an int Priority, a Uid and string Tags.
 */
using System.Collections.Generic;

namespace UnityLibrary.Hint
{
    public interface IPopupHint
    {
        void Activate();
        void Deactivate();

        int Priority { get; }
        string Uid { get; }
        IEnumerable<string> Tags { get; }
    }
}
