// The game's own race results loader (missing from the sources): a GuiWindowLoader for RaceResultsView.
using System;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Loads the results window on Show, passes it the race, and forwards its button events.
	/// </summary>
	public class RaceResultsLoader : GuiWindowLoader<RaceResultsView>
	{
		public event Action CollectAllClicked;
		public event Action CloseClicked;
		public event Action ViewRaceClicked;

		private IRaceInfo raceInfo;
		private BetType betType = BetType.Undefined;
		private bool mode3D;

		/// <summary>
		/// The arguments are kept, as the window may be shown only once it has loaded.
		/// </summary>
		public void Show(IRaceInfo raceInfo, BetType betType, bool mode3D)
		{
			this.raceInfo = raceInfo;
			this.betType = betType;
			this.mode3D = mode3D;
			Show();
		}

		protected override void ShowGuiWindow(RaceResultsView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.Show(raceInfo, betType, mode3D);
			}
		}

		protected override void InitWindow(RaceResultsView guiWindow)
		{
			guiWindow.CollectAllClicked += OnCollectAllClicked;
			guiWindow.CloseClicked += OnCloseClicked;
			guiWindow.ViewRaceClicked += OnViewRaceClicked;
			base.InitWindow(guiWindow);
		}

		protected override void UnloadWindow(RaceResultsView guiWindow)
		{
			if (guiWindow != null)
			{
				guiWindow.CollectAllClicked -= OnCollectAllClicked;
				guiWindow.CloseClicked -= OnCloseClicked;
				guiWindow.ViewRaceClicked -= OnViewRaceClicked;
			}
			base.UnloadWindow(guiWindow);
		}

		private void OnCollectAllClicked()
		{
			EventSender.SendEvent(CollectAllClicked);
		}

		private void OnCloseClicked()
		{
			EventSender.SendEvent(CloseClicked);
		}

		private void OnViewRaceClicked()
		{
			EventSender.SendEvent(ViewRaceClicked);
		}
	}
}
