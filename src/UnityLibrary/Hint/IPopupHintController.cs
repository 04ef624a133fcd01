/*
 * Holds popup hints that can be added, removed or blocked, answers whether one may be shown, and
 * raises Restarted.
 */
using System;

namespace UnityLibrary.Hint
{
    public interface IPopupHintController
    {
        event Action Restarted;

        void AddHint(IPopupHint hint);
        void RemoveHint(IPopupHint hint);

        void BlockHint(IPopupHint hint);

        bool CanHintBeShown(IPopupHint hint);

        bool IsEnabled { get; set; }
    }
}
