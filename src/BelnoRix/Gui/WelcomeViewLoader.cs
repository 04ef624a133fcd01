/*
 * Loader for the welcome window that re-raises the window's Closed event as its own. It subscribes
 * in InitWindow and unsubscribes in UnloadWindow, in each case before calling the base loader.
 */
using System;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	public class WelcomeViewLoader : GuiWindowLoader<WelcomeView>
	{
		public event Action Closed;

		protected override void ShowGuiWindow(WelcomeView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Show();
			}
		}

		protected override void InitWindow(WelcomeView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Closed += EmitClosed;
			}
			base.InitWindow(guiWindow);
		}

		protected override void UnloadWindow(WelcomeView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Closed -= EmitClosed;
			}
			base.UnloadWindow(guiWindow);
		}

		private void EmitClosed()
		{
			EventSender.SendEvent(Closed);
		}
	}
}
