/*
 * StrangeIoC context for the parade scene. It replaces the default command binder with
 * SignalCommandBinder, and when it is the first context created, it registers the shared services
 * through the MainContext helpers. It binds fewer of them than RaceContextBase: tutorial, AWData
 * and the scene signals are left out.
 */
using Assets.Scripts.MVCS;
using BelnoRix;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;
using UnityLibrary.AssetBundles;

namespace Assets.Scripts.MVCS
{
	public class ParadeContext : MVCSContext
	{
		public ParadeContext(ParadeContextView contextView) : base(contextView) { }

		public ParadeContext(ParadeContextView contextView, ContextStartupFlags flags) : base(contextView, flags) { }

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			// The base call has already bound ICommandBinder, so it is unbound first; binding it a
			// second time without this would clash with the existing binding.
			injectionBinder.Unbind<ICommandBinder>();
			// SignalCommandBinder lets signals, not only events, be bound to commands.
			injectionBinder.Bind<ICommandBinder>().To<SignalCommandBinder>();
		}

		protected override void mapBindings()
		{
			// firstContext refers to the first context that was started, so a parade context
			// created after another context skips these bindings and relies on the ones already
			// made.
			if (firstContext == this)
			{
				MainContext.BindAnalyticsManager(injectionBinder, commandBinder);
				MainContext.BindTableManager(injectionBinder, commandBinder);
				MainContext.BindRaceContextData(injectionBinder, commandBinder);
				MainContext.BindConstants(injectionBinder, commandBinder);
				MainContext.BindMisdData(injectionBinder, commandBinder);
				MainContext.BindSocialService(injectionBinder, commandBinder);
				MainContext.BindPlayer(injectionBinder, commandBinder);
				MainContext.BindClientSignals(injectionBinder, commandBinder);
				MainContext.BindClient(injectionBinder, commandBinder);
				MainContext.BindGameSettings(injectionBinder, commandBinder);

				// CrossContext makes this stub manager visible to contexts created later as well.
				injectionBinder.Bind<IAssetBundlesManager>().ToValue(AssetBundlesManagerStub.Instance).CrossContext();
			}
		}
	}
}
