/*
 * Loads the money box window and shows it with the top bar assigned to this loader.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class MoneyBoxLoader : GuiWindowLoader<MoneyBoxView>
	{
		[SerializeField] private TopBarView topBarView;

		protected override void Awake()
		{
			base.Awake();
			this.Check("topBarView", topBarView != null, LogType.Warning);
		}

		protected override void ShowGuiWindow(MoneyBoxView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Show(topBarView);
			}
		}
	}
}
