/*
 * A window that can be hidden and raises Hidden, so listeners can react to it closing.
 */
using System;

namespace BelnoRix.Gui
{
    public interface IGuiWindow
    {
        void Hide();
        event Action Hidden;
    }
}
