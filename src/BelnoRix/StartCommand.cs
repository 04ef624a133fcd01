/*
 * Command that loads the Lobby scene in single mode, replacing the open scenes, and then
 * dispatches ShowDebugingHudSignal.
 */
using BelnoRix;
using strange.extensions.command.impl;
using UnityEngine.SceneManagement;

namespace BelnoRix
{
	public class StartCommand : Command
	{
		public StartCommand()
		{
		}

		[Inject]
		public ShowDebugingHudSignal ShowDebugingHudSignal { get; set; }

		public override void Execute()
		{
			SceneManager.LoadScene("Lobby");
			// Dispatched right after the load request; Unity finishes a LoadScene call on a later
			// frame, so this runs before Lobby is in place.
			ShowDebugingHudSignal.Dispatch();
		}
	}
}
