/*
 * An object that draws debug GUI into a viewport and hints its preferred size.
 */
using UnityEngine;

namespace UnityLibrary.Debuging
{
    public interface IGuiDebug
    {
        Vector2 GuiSizeHint { get; }

        void UpdateGui(Rect viewport);
    }
}
