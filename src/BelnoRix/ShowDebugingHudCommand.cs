/*
 * Loads the HUD scene additively unless the main context container already lists a HudContext.
 * This keeps repeated dispatches from loading a second copy alongside the current scenes.
 */
using BelnoRix;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.mediation.impl;
using UnityEngine.SceneManagement;

namespace BelnoRix
{
	public class ShowDebugingHudCommand : Command
	{
		[Inject]
		public IContextContainer MainContextContainer { get; set; }

		public override void Execute()
		{
			var hudFound = false;

			foreach (var context in this.MainContextContainer.ContextList)
			{
				// The exact type is compared, so a context of a class derived from HudContext does
				// not count as found.
				if (context.GetType() == typeof(HudContext))
				{
					hudFound = true;
					break;
				}
			}

			if (!hudFound)
			{
				SceneManager.LoadScene("HUD", LoadSceneMode.Additive);
			}
		}
	}
}
