/*
 * A basic window that tracks whether it is shown. Close raises Closed and then Hides. Hide raises
 * Hidden only when the window was shown, so repeated or early Hide calls stay silent.
 */
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Debugging;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class SimpleView : MonoBehaviour, IGuiWindow 
    {
        private bool isShown;

        public event Action Closed;
        public event Action Hidden;

        public virtual void Show()
        {
            gameObject.SetActive(true);

            isShown = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            if (isShown)
                UnityLibrary.Additions.EventSender.SendEvent(Hidden);
            isShown = false;
        }

        public void Close()
        {
            // The shown state is captured before Hide resets it, so Closed fires only for a window
            // that was open.
            bool hideAfterClose = isShown;

            if (hideAfterClose)
                UnityLibrary.Additions.EventSender.SendEvent(Closed);

            Hide();
        }
    }
}
