/*
 * Destroys the context view GameObject of every HudContext in the injected context container,
 * which removes that HUD from the scene.
 */
using UnityEngine;
using strange.extensions.command.impl;
using System;

namespace BelnoRix {
	public class HideDebugingHudCommand : Command
	{
		[Inject]
		public IContextContainer MainContextContainer { get; set; }

		public override void Execute()
		{
            foreach (var context in MainContextContainer.ContextList)
	        {
				// Exact type match, so subclasses of HudContext are skipped.
				if (context.GetType() == typeof (HudContext)) {
					var go = context.GetContextView() as GameObject;
					if (go != null) {
                        UnityEngine.Object.Destroy(go);
					}
				}
	        }
		}
	}
}
