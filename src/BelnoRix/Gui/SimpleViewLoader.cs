/*
 * A loader for SimpleView windows that passes each window's Closed and Hidden events on as its
 * own. InitWindow subscribes the relays before base setup, and ShowGuiWindow calls the window's
 * Show.
 */
using System;
using UnityEngine;
using UnityLibrary.Debugging;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
    public class SimpleViewLoader<T> : GuiWindowLoader<T> where T : SimpleView, IGuiWindow 
    {
        public event Action Closed;
        public event Action Hidden;

        /// <summary>
        /// A null window is ignored instead of being shown.
        /// </summary>
        protected override void ShowGuiWindow(T guiWindow)
        {
            if (guiWindow != null)
                guiWindow.Show();
        }

        protected override void InitWindow(T guiWindow)
        {
            if (guiWindow != null)
            {
                // Subscribed before base.InitWindow, so events raised during base setup are
                // already relayed.
                guiWindow.Closed += EmitClosed;
                guiWindow.Hidden += EmitHidden;
            }

            base.InitWindow(guiWindow);
        }

        protected override void UnloadWindow(T guiWindow)
        {
            // Only the Closed relay is removed before base unloading.
            if (guiWindow != null)
                guiWindow.Closed -= EmitClosed;

            base.UnloadWindow(guiWindow);
        }

        private void EmitClosed()
        {
            EventSender.SendEvent(Closed);
        }

        private void EmitHidden()
        {
            EventSender.SendEvent(Hidden);
        }
    }
}
