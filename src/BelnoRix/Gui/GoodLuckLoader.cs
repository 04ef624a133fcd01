/*
 * Shows the GoodLuckView window handed in by the generic window loader base, ignoring a null
 * window.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
	public class GoodLuckLoader : GuiWindowLoader<GoodLuckView> 
	{ 
		#region implemented abstract members of GuiWindowLoader
		protected override void ShowGuiWindow (GoodLuckView guiWindow)
		{
			if (guiWindow != null)
			{	
				guiWindow.Show();
			}
		}
		#endregion
	}
}
