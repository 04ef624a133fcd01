/*
 * A window that activates one game type in a lobby and then closes.
 */
using UnityEngine;

namespace BelnoRix.Gui
{
	public class DiscoverGameView : SimpleView
	{
        /// <summary>
        /// Holds Time.realtimeSinceStartup from the last Play that had a lobby. It starts at 0.
        /// </summary>
        public static float PlayTime = 0;

        private Lobby lobby;

		private BetType betType = BetType.Undefined;

		public void Show(Lobby lobby, BetType betType)
		{
			this.lobby = lobby;
			this.betType = betType;
			Show();
		}

		/// <summary>
		/// Without a lobby, nothing is activated and PlayTime is left unchanged, but the window
		/// still closes.
		/// </summary>
		public void Play()
		{
			if (lobby != null)
			{
				lobby.ActivateGame(betType);
                PlayTime = Time.realtimeSinceStartup;
			}
			Close();
		}
	}
}
