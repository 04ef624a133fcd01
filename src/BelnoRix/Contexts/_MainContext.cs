using BelnoRix;
using strange.extensions.context.impl;
using UnityEngine;

namespace Assets.Scripts.MVCS
{
	/// <summary>
	/// The test root's context: the main context's bindings, and StartSignal starts the app.
	/// </summary>
	public class _MainContext : MainContext
	{
		public _MainContext(MonoBehaviour contextView) : base(contextView)
		{
		}

		protected override void mapBindings()
		{
			base.mapBindings();
			commandBinder.Bind<StartSignal>().To<_StartTestAppCommand>().To<StartCommand>().Once();
		}

		public override void Launch()
		{
			base.Launch();
			injectionBinder.GetInstance<StartSignal>().Dispatch();
		}
	}
}
