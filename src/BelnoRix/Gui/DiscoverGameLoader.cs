/*
 * Loads the discover-game window and opens it for the lobby and bet type set in the inspector. The
 * bet type defaults to Bingo.
 */
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class DiscoverGameLoader : SimpleViewLoader<DiscoverGameView>
	{
		[SerializeField]
		private Lobby lobby;

		[SerializeField]
		private BetType betType = BetType.Bingo;

		protected override void Awake()
		{
			base.Awake();
			this.Check("lobby", lobby != null, LogType.Warning);
		}

		protected override void ShowGuiWindow(DiscoverGameView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Show(lobby, betType);
			}
		}
	}
}
