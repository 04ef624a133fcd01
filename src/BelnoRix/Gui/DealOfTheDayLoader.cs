/*
 * Loads a DealOfTheDayView through the base loader and re-raises the window's Closed and Hidden
 * events as its own.
 */
using System;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	public class DealOfTheDayLoader : GuiWindowLoader<DealOfTheDayView>
	{
	    #region events

        public event Action Closed;
        public event Action Hidden;

	    #endregion
        protected override void Awake()
        {
            base.Awake();
        }
        protected override void ShowGuiWindow(DealOfTheDayView guiWindow)
        {
            if (guiWindow != null)
                guiWindow.Show();
        }

        /// <summary>
        /// Handlers are attached here and removed in UnloadWindow, so a reloaded window does not
        /// leave duplicate or stale subscriptions behind.
        /// </summary>
        protected override void InitWindow(DealOfTheDayView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Closed += EmitClosed;
                guiWindow.Hidden += EmitHidden;
            }
            base.InitWindow(guiWindow);
        }
        protected override void UnloadWindow(DealOfTheDayView guiWindow)
        {
            if (guiWindow != null)
            {
                guiWindow.Closed -= EmitClosed;
                guiWindow.Hidden -= EmitHidden;
            }
            base.UnloadWindow(guiWindow);
        }

        #region private methods

        void EmitClosed()
        {
            Closed.SendEvent();
        }

        void EmitHidden()
        {
            Hidden.SendEvent();
        }

        #endregion
    }
}
