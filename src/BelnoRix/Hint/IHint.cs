/*
 * Hint contract: Activate takes an onFinish callback and returns a bool, and each hint carries a
 * Priority, a UId and flags for being mandatory, ignoring hiders and being replaceable.
 */
using System;

namespace BelnoRix.Hint
{
    public interface IHint
    {
        bool IsActive { get; set; }
        int Priority { get; }
        bool Activate(Action onFinish);
        void Deactivate();
        string UId { get; }
        bool IsMandatory { get; }
        bool CanIgnoreHiders { get; }
        bool CanBeReplaced { get; }
    }
}
