/*
 * Builds the app-root Strange context, whose commands are dispatched by signals. Only the first
 * context to start runs the shared bindings, and the public static Bind* helpers let other
 * contexts make the same bindings when they start first. Long-lived services are created through
 * Keep, a static cache keyed by type and tied to one GameObject kept across scene loads. Because
 * every Bind* helper asks Keep for the same keys, repeated binding in later scenes reuses the same
 * Player, MiscData, AWData and client instead of creating new ones. When that GameObject is
 * destroyed, the cache is cleared and rebuilt on the next Keep call.
 */
using System;
using System.Collections.Generic;
using BelnoRix.AroundTheWorld;
using BelnoRix.Gui;
using BelnoRix.Networking;
using BelnoRix.Tutorial;
using strange.extensions.command.api;
using strange.extensions.command.impl;
using strange.extensions.context.api;
using strange.extensions.context.impl;
using strange.extensions.injector.api;
using UnityEngine;
using UnityLibrary.AssetBundles;
using UnityLibrary.Billing;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;

namespace BelnoRix
{
	/// <summary>
	/// The app-root context (the lobby's). Its static Bind* helpers bind the shared services; the race,
	/// parade and AW contexts call them when they start first. The services that outlive a scene (the
	/// client and its login, the player, the data it fills) are kept on one object across scene loads.
	/// </summary>
	public class MainContext : MVCSContext, IContextContainer
	{
		/// <summary>
		/// Owns the lifetime of everything in services: when Unity destroys it, the == null check
		/// in Keep succeeds and the cache is cleared.
		/// </summary>
		private static GameObject servicesRoot;
		/// <summary>
		/// Keyed by the instance's static type (typeof(T) in Keep&lt;T&gt;) or by a factory type
		/// for the client, so there is one instance per key.
		/// </summary>
		private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		/// <summary>
		/// Mirrors the contexts added to and removed through this context, so that ContextList can
		/// enumerate them.
		/// </summary>
		private readonly List<Context> contexts = new List<Context>();

		public MainContext(MonoBehaviour contextView) : base(contextView)
		{
		}

		public MainContext(MonoBehaviour contextView, ContextStartupFlags flags) : base(contextView, flags)
		{
		}

		public IEnumerable<Context> ContextList
		{
			get { return contexts; }
		}

		/// <summary>
		/// Swaps the default command binder for the signal-based one before any bindings are made,
		/// so commandBinder.Bind&lt;XSignal&gt;() maps commands to signals.
		/// </summary>
		protected override void addCoreComponents()
		{
			base.addCoreComponents();
			// Commands are bound to signals.
			injectionBinder.Unbind<ICommandBinder>();
			injectionBinder.Bind<ICommandBinder>().To<SignalCommandBinder>();
		}

		/// <summary>
		/// The list is updated before the base call, so the context is listed even while the base
		/// class is still registering it.
		/// </summary>
		public override Context AddContext(Context context)
		{
			contexts.Add(context);
			return base.AddContext(context);
		}

		public override Context RemoveContext(Context context)
		{
			contexts.Remove(context);
			return base.RemoveContext(context);
		}

		protected override void mapBindings()
		{
			base.mapBindings();

			// A MainContext that is not the first context keeps only the base bindings and relies
			// on the first context's cross-context bindings.
			if (firstContext != this)
			{
				return;
			}

			// Lets views and commands in other contexts reach this context and its ContextList
			// through injection.
			injectionBinder.Bind<IContextContainer>().ToValue(this).CrossContext();

			// BindPlayer and BindClient both call Keep for typeof(Player), typeof(MiscData) and
			// typeof(AWData), so the client's factory gets the same instances that are bound here,
			// whichever helper runs first.
			BindAnalyticsManager(injectionBinder, commandBinder);
			BindTableManager(injectionBinder, commandBinder);
			BindRaceContextData(injectionBinder, commandBinder);
			BindTutorial(injectionBinder, commandBinder);
			BindConstants(injectionBinder, commandBinder);
			BindMisdData(injectionBinder, commandBinder);
			BindAWData(injectionBinder, commandBinder);
			BindSocialService(injectionBinder, commandBinder);
			BindPlayer(injectionBinder, commandBinder);
			BindClientSignals(injectionBinder, commandBinder);
			BindClient(injectionBinder, commandBinder);
			BindGameSettings(injectionBinder, commandBinder);

			// These signal singletons are cross-context, so every context that injects them shares
			// one instance.
			injectionBinder.Bind<BindClientStubSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<SceneShownSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<BindClientSignal>().ToSingleton().CrossContext();
			injectionBinder.Bind<IAssetBundlesManager>().ToValue(AssetBundlesManager.Instance).CrossContext();

			// The lobby's own services and the components of its scene
			injectionBinder.Bind<IInAppBillingManager>().ToValue(Keep(() => new InAppBillingManager()));
			// The true argument also searches inactive children; the binding is local to the
			// lobby's context.
			injectionBinder.Bind<IInAppBillingController>().ToValue(contextView.GetComponentInChildren<InAppBillingController>(true));
			injectionBinder.Bind<RacecourseContextsManager>().ToValue(contextView.GetComponentInChildren<RacecourseContextsManager>(true)).CrossContext();
			// Bound without CrossContext, so these two singletons exist only within the lobby's
			// context.
			injectionBinder.Bind<IRaceViewStateResolver>().To<RaceViewStateResolver>().ToSingleton();
			injectionBinder.Bind<IAssetBundlesPreloader>().To<AssetBundlesPreloader>().ToSingleton();

			injectionBinder.Bind<LevelUpSignal>().ToSingleton();
			injectionBinder.Bind<LackOfCoinsSignal>().ToSingleton();
			injectionBinder.Bind<CheckForUpdatesSignal>().ToSingleton();
			injectionBinder.Bind<ShowNewAWBetSignal>().ToSingleton();
			injectionBinder.Bind<BingoRaceSelectedSignal>().ToSingleton();
			injectionBinder.Bind<BingoCardSelectedSignal>().ToSingleton();
			injectionBinder.Bind<WinningBingoCardShownSignal>().ToSingleton();
			injectionBinder.Bind<AWRaceSelectedSignal>().ToSingleton();

			commandBinder.Bind<ShowDebugingHudSignal>().To<ShowDebugingHudCommand>();
			commandBinder.Bind<HideDebugingHudSignal>().To<HideDebugingHudCommand>();
			commandBinder.Bind<CollectBingoCardSignal>().To<CollectBingoCardCommand>();
			commandBinder.Bind<BuyNewBingoBetSignal>().To<BuyNewBingoBetCommand>();
			commandBinder.Bind<BuyNewAWBetSignal>().To<BuyNewAWBetCommand>();
			commandBinder.Bind<NewAWBetSignal>().To<NewAWBetCommand>();
			commandBinder.Bind<ShowNewBingoBetSignal>();

			mediationBinder.Bind<BingoCardGridView>().To<BingoCardGridMediator>();
			mediationBinder.Bind<BingoCardView>().To<BingoCardMediator>();
			mediationBinder.Bind<BingoRaceView>().To<BingoRaceMediator>();
			mediationBinder.Bind<AWRaceView>().To<AWRaceMediator>();
			mediationBinder.Bind<CompetitorViewCommon>().To<CompetitorMediatorCommon>();
			mediationBinder.Bind<CompetitorStatusView>().To<CompetitorStatusMediator>();
			mediationBinder.Bind<HorseCompetitorView>().To<HorseCompetitorMediator>();
			mediationBinder.Bind<DogCompetitorView>().To<DogCompetitorMediator>();
			mediationBinder.Bind<JumpsCompetitorView>().To<JumpsCompetitorMediator>();
			mediationBinder.Bind<TrottingCompetitorView>().To<TrottingCompetitorMediator>();
			mediationBinder.Bind<NewBingoBetView>().To<NewBingoBetMediator>();
			mediationBinder.Bind<NewAWBetView>().To<NewAWBetMediator>();
		}

		/// <summary>
		/// Shows the debug HUD, as the AW context does when it starts first.
		/// </summary>
		public override void Launch()
		{
			// Base launch runs first, so the bindings and the command for ShowDebugingHudSignal
			// are in place before the signal is dispatched.
			base.Launch();
			if (firstContext == this)
			{
				injectionBinder.GetInstance<ShowDebugingHudSignal>().Dispatch();
			}
		}

		public static void BindAnalyticsManager(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			// The one the start-up spawned, else a blank one.
			injectionBinder.Bind<IAnalyticsManager>().ToValue(Keep(() => UnityEngine.Object.FindObjectOfType<AnalyticsManager>() ?? servicesRoot.AddComponent<AnalyticsManager>())).CrossContext();
		}

		public static void BindTableManager(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			injectionBinder.Bind<IHPTablesManager>().ToValue(TablesManager.Instance).CrossContext();
			// Not a singleton: each injection of IBingoCard gets a new BingoCard.
			injectionBinder.Bind<IBingoCard>().To<BingoCard>().CrossContext();
		}

		public static void BindRaceContextData(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			injectionBinder.Bind<IRaceContextData>().ToValue(Keep(() => new RaceContextData())).CrossContext();
		}

		public static void BindTutorial(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			commandBinder.Bind<StartTutorialSignal>().To<StartTutorialCommand>();
			commandBinder.Bind<StopTutorialSignal>().To<StopTutorialCommand>();
			// Kept across scene loads, as the stub client that listens to it: the tutorial race's scene says so on the same signal.
			injectionBinder.Bind<FinishTutorialRaceSignal>().ToValue(Keep(() => new FinishTutorialRaceSignal())).CrossContext();
		}

		public static void BindConstants(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			injectionBinder.Bind<Constants>().ToValue(Singletone<Constants>.Instance).CrossContext();
		}

		public static void BindMisdData(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			// One MiscData instance serves three interfaces, so time reads through
			// IDateTimeProvider and data reads through IMiscData see the same state.
			var miscData = Keep(() => new MiscData());
			injectionBinder.Bind<MiscData>().ToValue(miscData).CrossContext();
			injectionBinder.Bind<IMiscData>().ToValue(miscData).CrossContext();
			injectionBinder.Bind<UnityLibrary.Network.IDateTimeProvider>().ToValue(miscData).CrossContext();
		}

		public static void BindAWData(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			var awData = Keep(() => new AWData());
			injectionBinder.Bind<AWData>().ToValue(awData).CrossContext();
			injectionBinder.Bind<IAWData>().ToValue(awData).CrossContext();
		}

		public static void BindSocialService(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			// Uses the Constants singleton directly when the service is first created; later calls
			// return the cached service, so a changed picture URL is not picked up.
			injectionBinder.Bind<ISocialService>().ToValue(Keep(() => new FacebookExtService(Singletone<Constants>.Instance.FbSharePictureUrl))).CrossContext();
			// Cross-context singleton, so all contexts share one caching wrapper over the kept
			// ISocialService.
			injectionBinder.Bind<IGuiSocialService>().To<GuiCachingSocialService>().ToSingleton().CrossContext();
			commandBinder.Bind<InitSocialServiceSignal>().To<InitSocialServiceCommand>();
		}

		public static void BindPlayer(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			// Keyed by typeof(Player), the same key BindClient uses, so both bindings refer to the
			// client's own player.
			var player = Keep(() => new Player());
			injectionBinder.Bind<Player>().ToValue(player).CrossContext();
			injectionBinder.Bind<IPlayer>().ToValue(player).CrossContext();
		}

		public static void BindClientSignals(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			commandBinder.Bind<InitClientSignal>().To<InitClientCommand>();
			commandBinder.Bind<LoginSignal>().To<LoginClientCommand>();
			commandBinder.Bind<LogoutSignal>().To<LogoutClientCommand>();
			commandBinder.Bind<CollectBonusSignal>().To<CollectBonusClientCommand>();
			commandBinder.Bind<CollectWelcomeBonusSignal>().To<CollectWelcomeBonusCommand>();
			commandBinder.Bind<CollectLikeBonusSignal>().To<CollectLikeBonusCommand>();
			commandBinder.Bind<UpdateConstantsSignal>().To<UpdateConstantsClientCommand>();
			commandBinder.Bind<LoadCompetitorInfoSignal>().To<LoadCompetitorInfoCommand>();
			commandBinder.Bind<LoadRaceInfoSignal>().To<LoadRaceInfoCommand>();
			commandBinder.Bind<LoadRaceCompetitorsInfoSignal>().To<LoadRaceCompetitorsInfoCommand>();
			commandBinder.Bind<AddCoinsSignal>().To<AddCoinsClientCommand>();
			commandBinder.Bind<AddMoneyBoxCoinsSignal>().To<AddMoneyBoxCoinsCommand>();
			commandBinder.Bind<PlaceBetSignal>().To<PlaceBetClientCommand>();
			commandBinder.Bind<PlaceBingoBetSignal>().To<PlaceBingoBetClientCommand>();
			commandBinder.Bind<PlaceAWBetSignal>().To<PlaceAWBetClientCommand>();
			commandBinder.Bind<PlaceInPlayRndBetSignal>().To<PlaceInPlayRndBetClientCommand>();
			commandBinder.Bind<CloseBetsSignal>().To<CloseBetsClientCommand>();
			commandBinder.Bind<CloseAWStageSignal>().To<ColoseAWStageCommand>();
			commandBinder.Bind<RestartAWGameSignal>().To<RestartAWGameCommand>();
			commandBinder.Bind<CloseLostBingoBetsSignal>().To<CloseLostBingoBetsClientCommand>();
			commandBinder.Bind<CloseLostAWBetsSignal>().To<CloseLostAWBetsClientCommand>();
			commandBinder.Bind<UpdateAWDataSignal>().To<UpdateAWDataClientCommand>();
			commandBinder.Bind<UpdateRacesSignal>().To<UpdateRacesClientCommand>();
			commandBinder.Bind<UpdateBingoCardsSignal>().To<UpdateBingoCardsClientCommand>();
			commandBinder.Bind<UpdateCompetitorsSignal>().To<UpdateCompetitorsClientCommand>();
			commandBinder.Bind<UpdateJackpotEventsSignal>().To<UpdateJackpotEventsClientCommand>();
			commandBinder.Bind<RegisterNotificationsTokenSignal>().To<RegisterNotificationsTokenClientCommand>();
			commandBinder.Bind<UnregisterNotificationsTokenSignal>().To<UnregisterNotificationsTokenClientCommand>();
			commandBinder.Bind<GetMoneyBoxCoinCountSignal>().To<GetMoneyBoxCoinCountCommand>();
			commandBinder.Bind<GetDealOfTheDayDetailsSignal>().To<GetDealOfTheDayDetailsClientCommand>();
			commandBinder.Bind<CreateLiveOddsConnectionSignal>().To<CreateLiveOddsConnectionClientCommand>();
			commandBinder.Bind<NotifyNativeSignal>().To<NotifyNativeCommand>();
			commandBinder.Bind<ShowQuestionNativeSignal>().To<ShowQuestionNativeCommand>();
			commandBinder.Bind<ShowToastSignal>().To<ShowToastCommand>();
		}

		/// <summary>
		/// The real client, or the offline stub while the tutorial runs. The client and its login are kept
		/// across scene loads until the tutorial starts or stops.
		/// </summary>
		public static void BindClient(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			// The factories get the kept services straight away: injecting the player here would need the
			// social service, which needs this client.
			var tables = TablesManager.Instance;
			var constants = Singletone<Constants>.Instance;
			var player = Keep(() => new Player());
			var miscData = Keep(() => new MiscData());
			var awData = Keep(() => new AWData());
			// The key is the factory type, not the client type. After the tutorial flag flips, the
			// other factory's client is created or reused, and the previous client stays cached
			// under its own key.
			var client = SimpleTutorialController.isStarted
				? Keep(typeof(ClientStubFactory), () => new ClientStubFactory { Player = player, Constants = constants, Tables = tables, MiscData = miscData, AWData = awData }.GetClient())
				: Keep(typeof(ClientFactory), () => new ClientFactory { Player = player, Constants = constants, Tables = tables, MiscData = miscData, AWData = awData }.GetClient());
			// The same client object is bound as both interfaces, so score queries and other
			// client calls share one connection and login.
			injectionBinder.Bind<IBelnoRixClient>().ToValue(client).CrossContext();
			injectionBinder.Bind<IUserScoresService>().ToValue(client).CrossContext();
		}

		public static void BindGameSettings(IInjectionBinder injectionBinder, ICommandBinder commandBinder)
		{
			injectionBinder.Bind<GameSettings>().ToValue(Keep(() => new GameSettings())).CrossContext();
		}

		/// <summary>
		/// T is taken from the lambda's return type. For example, Keep(() =&gt; new Player())
		/// caches under typeof(Player), while a lambda typed as an interface would use a different
		/// key.
		/// </summary>
		private static T Keep<T>(Func<T> create)
		{
			return (T)Keep(typeof(T), () => create());
		}

		/// <summary>
		/// One instance a key while the services' object lives; the engine's reset destroys the object and
		/// with it the kept services.
		/// </summary>
		private static object Keep(Type key, Func<object> create)
		{
			// A destroyed root compares equal to null under Unity's == operator, so old services
			// are dropped and new ones are created for the fresh root.
			if (servicesRoot == null)
			{
				services.Clear();
				servicesRoot = new GameObject("MainContextServices");
				// Keeps the root and the cache alive across scene loads; only an explicit destroy
				// or an engine reset ends them.
				UnityEngine.Object.DontDestroyOnLoad(servicesRoot);
			}

			object service;
			if (!services.TryGetValue(key, out service))
			{
				// The factory is called only on the first request for a key; later calls return
				// this instance even if they pass a different factory.
				service = create();
				// Add cannot hit a duplicate key here because TryGetValue has just failed for it.
				services.Add(key, service);
			}
			return service;
		}
	}
}
