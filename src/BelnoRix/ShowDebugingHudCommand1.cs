/*
 * Loads the HUD scene additively unless HUD.Exists is already true, so a second HUD is not stacked
 * on the current scenes.
 */
using BelnoRix;
using BelnoRix.Gui;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.mediation.impl;
using UnityEngine.SceneManagement;

namespace BelnoRix
{
	public class ShowDebugingHudCommand1 : Command
	{
		public override void Execute()
		{
			if (!HUD.Exists)
			{
				SceneManager.LoadScene("HUD", LoadSceneMode.Additive);
			}
		}
	}
}
