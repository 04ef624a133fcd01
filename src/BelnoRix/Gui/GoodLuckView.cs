/*
 * A window that only toggles its game object on and off, raising Hidden when it is hidden.
 */
using System;
using BelnoRix;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	public class GoodLuckView : strange.extensions.mediation.impl.View, IGuiWindow
	{
        #region events

        public event Action Hidden;

        #endregion


        #region IGuiWindow

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
			// Hidden is raised while the object is still active.
			EventSender.SendEvent(Hidden);
            gameObject.SetActive(false);
        }

        #endregion
	}
}
