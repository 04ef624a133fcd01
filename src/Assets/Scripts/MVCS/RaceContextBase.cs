/*
 * Base context shared by the race scenes. It swaps in SignalCommandBinder, lets subclasses
 * register their race and runner controllers, and binds race-scene signals as per-context
 * singletons. When this context is the first one started, it also registers the app-wide services
 * through the MainContext helpers and makes a few signals and the asset bundles stub
 * cross-context.
 */
using BelnoRix;
using BelnoRix.Gui;
using BelnoRix.Tutorial;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary.Additions;
using UnityLibrary.Analytics;
using UnityLibrary.AssetBundles;
using UnityLibrary.Extensions;
using UnityLibrary.Network;
using BelnoRix.Networking;

namespace Assets.Scripts.MVCS
{
	public abstract class RaceContextBase : MVCSContext
	{
		public RaceContextBase(RaceContextViewBase contextView) : base(contextView) { }

		public RaceContextBase(RaceContextViewBase contextView,
			ContextStartupFlags flags) : base(contextView, flags) { }

		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			// ICommandBinder was bound by the base call; it is unbound before rebinding so the
			// SignalCommandBinder mapping replaces the default one.
			injectionBinder.Unbind<ICommandBinder>();
			injectionBinder.Bind<ICommandBinder>().To<SignalCommandBinder>();
		}

		/// <summary>
		/// Each controller is bound under both its base type and its concrete type, so an injection
		/// asking for RaceController and one asking for, say, HorseRaceController receive the same
		/// instance. A null controller is simply not bound. The method ends by calling the
		/// parameterless overload, so one call maps everything.
		/// </summary>
		protected void MapBindings<TRaceController, TRunnerController>(TRaceController raceController, TRunnerController runnerController)
			where TRaceController : RaceController
			where TRunnerController : RunnerController
		{
			if (raceController != null)
			{
				injectionBinder.Bind<RaceController>().ToValue(raceController);
				injectionBinder.Bind<TRaceController>().ToValue(raceController);
			}
			if (runnerController != null)
			{
				injectionBinder.Bind<RunnerController>().ToValue(runnerController);
				injectionBinder.Bind<TRunnerController>().ToValue(runnerController);
			}

			MapBindings();
		}

		/// <summary>
		/// The signals below are bound in every race context, so commands and mediators within one
		/// context share one instance of each.
		/// </summary>
		protected void MapBindings()
		{
			injectionBinder.Bind<RunnerSelectedSignal>().ToSingleton();
			injectionBinder.Bind<RunnerDeselectedSignal>().ToSingleton();
			injectionBinder.Bind<RaceCourse3DView.ReloadRaceSignal>().ToSingleton();
			injectionBinder.Bind<LevelUpSignal>().ToSingleton();
			injectionBinder.Bind<ShowNewBingoBetSignal>().ToSingleton();

			// Only the first context started registers the shared services; later contexts see the
			// cross-context bindings made here and skip this block.
			if (firstContext == this)
			{
				MainContext.BindAnalyticsManager(injectionBinder, commandBinder);
				MainContext.BindTableManager(injectionBinder, commandBinder);
				MainContext.BindRaceContextData(injectionBinder, commandBinder);
				MainContext.BindTutorial(injectionBinder, commandBinder);
				MainContext.BindConstants(injectionBinder, commandBinder);
				MainContext.BindMisdData(injectionBinder, commandBinder);
				MainContext.BindAWData(injectionBinder, commandBinder);
				MainContext.BindSocialService(injectionBinder, commandBinder);
				MainContext.BindPlayer(injectionBinder, commandBinder);
				MainContext.BindClientSignals(injectionBinder, commandBinder);
				MainContext.BindClient(injectionBinder, commandBinder);
				MainContext.BindGameSettings(injectionBinder, commandBinder);

				// These three signals and the stub manager are marked CrossContext so other
				// contexts loaded later inject the same instances.
				injectionBinder.Bind<BindClientStubSignal>().ToSingleton().CrossContext();
				injectionBinder.Bind<SceneShownSignal>().ToSingleton().CrossContext();
				injectionBinder.Bind<BindClientSignal>().ToSingleton().CrossContext();

				injectionBinder.Bind<IAssetBundlesManager>().ToValue(AssetBundlesManagerStub.Instance).CrossContext();
			}
		}
	}
}
