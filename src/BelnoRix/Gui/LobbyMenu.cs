// The game's own lobby pop-up menu (missing from the sources), written from TopBarView's use.
using UnityEngine;

namespace BelnoRix.Gui
{
	/// <summary>
	/// A pop-up panel of the lobby: Show opens it, Hide (its close button, wired in the scene)
	/// closes it.
	/// </summary>
	public class LobbyMenu : MonoBehaviour
	{
		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
