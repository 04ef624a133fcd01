using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.impl;
using UnityEngine;

namespace BelnoRix
{
	/// <summary>
	/// The debug HUD scene's context, added to the main context; the HUD's views use the shared bindings.
	/// </summary>
	public class HudContext : MVCSContext
	{
		public HudContext(MonoBehaviour contextView) : base(contextView)
		{
		}

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			injectionBinder.Unbind<ICommandBinder>();
			injectionBinder.Bind<ICommandBinder>().To<SignalCommandBinder>();
		}
	}

	public class HudContextView : ContextView
	{
		private void Awake()
		{
			context = new HudContext(this);
		}
	}
}
