using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Hint;
using BelnoRix.Host;
using BelnoRix.Tutorial;
using P31Temp.Tbay.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary.Debuging;
using Xunit;

namespace BelnoRix.Tests
{
	// The tutorial, hints, notifications, asset bundles, analytics and the debug tools, each from the host's start.
	public class SystemJobTests : ServerGameTest
	{
		[Fact]
		public void AnalyticsPassTheLaunchAndTheOpenedRaceToAppsFlyerAndFlurry()
		{
			StartServer();
			StartGame();

			// Both analytics services must report the same last event: "launched" right after
			// start, then "odds_view" once a race card is opened.
			Assert.True(Run(() => AppsFlyer.LastEvent == "launched" && FlurryAndroid.LastEvent == "launched"));
			Assert.True(Run(() => RaceCards().Any()));
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => AppsFlyer.LastEvent == "odds_view" && FlurryAndroid.LastEvent == "odds_view"));
		}

		[Fact]
		public void TheTutorialRunsOnTheStubClientThroughItsRaceToItsEndAndHandsBackToTheRealClient()
		{
			StartServer();
			// A running Leopardstown race gives the lobby a race to watch after the tutorial hands
			// back to the real client.
			Server.StartRace(Server.Races.Values.First(r => r.Course.Name == "Leopardstown").Id);
			StartGame();
			var topBar = Find<TopBarView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));

			UICamera.Click(Child(Find<Lobby>(), "tutorialButton"));
			// The first top bar being destroyed shows the lobby was rebuilt for the tutorial; the
			// new bar shows the tutorial's balance of 100000, not the real player's 10000.
			Assert.True(Run(() => topBar == null && Label(Find<TopBarView>(), "coinsLabel").text == "100000"));
			Assert.Equal("2 LVL", Label(Find<TopBarView>(), "levelLabel").text);
			Assert.True(Run(() => Prompt() == "Tap the race to see its runners" && RaceCards().Any()));
			Assert.Equal(new[] { "Kempton" }, RaceCards().Select(c => Label(c, "racecourseNameLabel").text));

			UICamera.Click(Child(RaceCards().Single(), "button"));
			Assert.True(Run(() => Prompt() == "Pick a runner and place your bet"));
			var betting = Find<RaceBettingView>();
			// Runners counts only rows with a number, so the tutorial's race has six runner rows.
			Assert.Equal(6, Runners(betting).Count());
			UICamera.Click(Child(Runners(betting).First(), "button"));
			UICamera.Click(Child(betting, "placeBetButton"));
			// One 10-coin bet: 100000 - 10 = 99990.
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "99990"));

			// The race goes live: the slip's view before the race ends the step and opens the tutorial's race view.
			Assert.True(Run(() => Find<RaceCourse3DView>() != null && Find<CircleRaceProgressView>() != null));
			Assert.True(Child(Find<RaceCourse3DView>(), "backButton").activeInHierarchy);

			// The race runs to its finish; its results, then the collect, end the tutorial on the real client.
			RaceResultsView results = null;
			// The race runs to its finish here, so this wait gets a 60 timeout.
			Assert.True(Run(() => Prompt() == "Collect your winnings" && (results = Find<RaceResultsView>()) != null, 60));
			Assert.Equal("COLLECT", Label(results, "buttonLabel").text);
			UICamera.Click(Child(results, "collectButton"));
			// The balance back at 10000 and level 1 show the real client's player again.
			Assert.True(Run(() => Find<TopBarView>() != null && Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			Assert.Equal("1 LVL", Label(Find<TopBarView>(), "levelLabel").text);
			Assert.Equal("", Prompt());
			// More than one card means the lobby no longer shows only the tutorial's Kempton race.
			Assert.True(Run(() => RaceCards().Count() > 1));

			// A running race watched later: Back returns to the lobby on the real client, with no tutorial.
			UICamera.Click(Child(RaceCards().First(c => Label(c, "racecourseNameLabel").text == "Leopardstown"), "button"));
			Assert.True(Run(() => Find<RaceCourse3DView>() != null));
			UICamera.Click(Child(Find<RaceCourse3DView>(), "backButton"));
			Assert.True(Run(() => Find<TopBarView>() != null && Label(Find<TopBarView>(), "coinsLabel").text == "10000" && RaceCards().Count() > 1));
			Assert.Equal("", Prompt());
		}

		[Fact]
		public void ADeepLinkReloadsTheLobbyWithItsBetTypeAndOpensItsRace()
		{
			StartServer();
			StartGame();
			Assert.True(Run(() => RaceCards().Any()));
			// Tapped while in Bingo, a lobby loaded again.
			UICamera.Click(GameObject.Find("BingoGameButton"));
			Assert.True(Run(() => Find<BingoCardView>() != null));
			// The link targets the earliest horse race (sport 1) still waiting.
			var race = Server.Races.Values.Where(r => r.Sport == 1 && r.StatusAt(Server.Now) == GameServer.RaceStatus.Waiting).OrderBy(r => r.Start).First();
			var lobby = Find<Lobby>();
			int reloads = 0, tracked = 0;
			// The two handlers count main-scene loads and deep-link log lines, so the test can
			// check that each happens exactly once.
			SceneManager.sceneLoaded += (scene, mode) => reloads += scene.name == Scenes.Main ? 1 : 0;
			Application.logMessageReceived += (message, stack, type) => tracked += message.StartsWith("NotificationClient deep link:") ? 1 : 0;

			NotificationClient.SetDeepLinkPayload("{\"eventItemID\":\"" + race.Id + "\",\"eventType\":\"1\",\"eventProviderID\":\"1\",\"betType\":\"1\"}");

			// The old lobby being null shows the scene was reloaded before the betting view
			// opened.
			Assert.True(Run(() => lobby == null && Find<RaceBettingView>() != null && RaceName() != ""));
			// The name is the course plus the local start time with a leading space, e.g. Kempton
			// at 14:05 gives "Kempton 14:05".
			Assert.Equal(race.Course.Name + race.Start.ToLocalTime().ToString(" HH:mm"), RaceName());
			Assert.Equal(BetType.Lobby, Lobby.betType);
			// The extra 30 steps give a late second reload or second tracking line time to show up
			// before the counts are compared.
			EngineLoop.Step(30);
			Assert.Equal((1, 1), (reloads, tracked));
		}

		[Fact]
		public void ThePushTokenOfTheNotificationPlugInIsSentToTheServerOnceLoggedIn()
		{
			StartServer();
			StartGame();

			// TryGetValue fails until the player has logged in, so the poll waits for both the
			// player and its push token.
			Assert.True(Run(() => Server.Players.TryGetValue(SystemInfo.deviceUniqueIdentifier, out var player) && player.PushToken != null));
			Assert.True(NotificationClient.IsRegistered(false));
		}

		[Fact]
		public void TheRaceHintShowsOverTheGridOnceAndNotAgain()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => HintText() == "Tap a race to bet on its runners" && RaceCards().Any()));
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => HintText() == ""));

			// Restart relaunches the app on the same device, so the race hint's earlier showing
			// must carry over.
			Restart();
			Assert.True(Run(() => RaceCards().Any()));
			// A predicate that is never true makes Run wait its full timeout of 2, giving a hint
			// time to appear before the check.
			Run(() => false, 2);
			Assert.Equal("", HintText());
		}

		[Fact]
		public void TheLobbysPopupHintsShowOnlyWhileTheLobbysGameIsActive()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => HintText() == "Tap a race to bet on its runners" && RaceCards().Any()));
			UICamera.Click(GameObject.Find("BingoGameButton"));
			// Switching to Bingo hides the lobby's hint; switching back to the regular game shows
			// it again.
			Assert.True(Run(() => HintText() == ""));
			UICamera.Click(GameObject.Find("RegularGameButton"));
			Assert.True(Run(() => HintText() == "Tap a race to bet on its runners"));
		}

		[Fact]
		public void TheRunnerHintFollowsTheRaceHintUntilARunnerIsPicked()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => HintText() == "Tap a race to bet on its runners" && RaceCards().Any()));
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => HintText() == "Tap a runner to back it"));
			UICamera.Click(Child(Runners(Find<RaceBettingView>()).First(), "button"));
			Assert.True(Run(() => HintText() == ""));
		}

		[Fact]
		public void TheWalkthroughsEndShowsAfterTheLobbysHintsOnceAndNotAgainAfterANewLaunch()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => RaceCards().Any()));
			// The end view is fetched once and its activeInHierarchy is checked throughout; it
			// stays hidden until both the race hint and the runner hint are done.
			var end = Child(Find<HintController>(), "onTutorialFinishView");
			// Not before the lobby's hints: neither in Bingo nor by the lobby's game button.
			UICamera.Click(GameObject.Find("BingoGameButton"));
			Run(() => false, 2);
			Assert.False(end.activeInHierarchy);
			UICamera.Click(GameObject.Find("RegularGameButton"));
			Assert.True(Run(() => RaceCards().Any()));
			Run(() => false, 2);
			Assert.False(end.activeInHierarchy);
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => Runners(Find<RaceBettingView>()).Any()));
			UICamera.Click(Child(Runners(Find<RaceBettingView>()).First(), "button"));
			Run(() => false, 2);
			Assert.False(end.activeInHierarchy);
			// After them, the lobby's game button opens it.
			UICamera.Click(GameObject.Find("RegularGameButton"));
			// Only after the runner is picked does the game button open the walkthrough's end.
			Assert.True(Run(() => end.activeInHierarchy));
			Assert.Equal("Now you know the game: good luck!", Label(end.transform, "label").text);
			UICamera.Click(Child(end.transform, "finishButton"));
			Assert.False(end.activeInHierarchy);

			// After a relaunch the same steps must not show the end again, because it has already
			// been shown and closed.
			Restart();
			Assert.True(Run(() => RaceCards().Any()));
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => Runners(Find<RaceBettingView>()).Any()));
			UICamera.Click(Child(Runners(Find<RaceBettingView>()).First(), "button"));
			UICamera.Click(GameObject.Find("RegularGameButton"));
			Run(() => false, 2);
			Assert.False(Child(Find<HintController>(), "onTutorialFinishView").activeInHierarchy);
		}

		[Fact]
		public void WithTooltipsSwitchedOffInTheSettingsNoHintShows()
		{
			StartServer();
			StartGame();
			Assert.True(Run(() => HintText() == "Tap a race to bet on its runners" && RaceCards().Any()));

			UICamera.Click(Child(Find<Lobby>(), "SettingsButton"));
			// Pressing the toggle's bar at 0.1 switches tooltips off; the assert needs PressBar to
			// report success.
			Assert.True(PressBar(Child(Find<GameSettingsView>(), "tooltipsToggle"), 0.1f));
			UICamera.Click(Child(Find<GameSettingsView>(), "okButton"));
			Assert.True(Run(() => HintText() == ""));
			// Nor the one-time hints: none over a race's runners, and after a runner no walkthrough's end.
			UICamera.Click(Child(OpenCard(), "button"));
			Assert.True(Run(() => Runners(Find<RaceBettingView>()).Any()));
			Run(() => false, 2);
			// BetViewHint is the one-time hint over a race's runners; with tooltips off it stays
			// inactive.
			Assert.False(Find<BetViewHint>().IsActive);
			UICamera.Click(Child(Runners(Find<RaceBettingView>()).First(), "button"));
			UICamera.Click(GameObject.Find("RegularGameButton"));
			Run(() => false, 2);
			Assert.False(Child(Find<HintController>(), "onTutorialFinishView").activeInHierarchy);
		}

		[Fact]
		public void TheDebugHudLoadsOnceOverTheLobbyAndDrawsNothing()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => Find<HUD>() != null));
			var hud = Find<HUD>();
			// The HUD's context must be registered among the lobby context's child contexts.
			var contexts = ((IContextContainer)Find<LobbyContextView>().context).ContextList;
			Assert.Contains(Find<HudContextView>().context, contexts);
			Assert.NotNull(hud.GetComponent<ConsoleGui>());
			Run(() => false, 1);
			// After a further run, a single HUD still exists, so the lobby loaded it only once.
			Assert.Single(Object.FindObjectsOfType<HUD>());
		}

		[Fact]
		public void ARaceScenesBundleIsDownloadedOnceThenLoadedFromTheCache()
		{
			StartServer();
			Server.StartRace(Server.Races.Values.First(r => r.Course.Name == "Leopardstown").Id);
			StartGame();
			WatchTheRunningRace();
			// The running Leopardstown race uses Kempton's scene, so the one download is Kempton's
			// bundle path.
			Assert.Equal(new[] { "rest/Android/v60/racecourses/kempton.unity3d" }, Server.BundleDownloads);

			Restart();
			WatchTheRunningRace();
			// The relaunch watches the same race without a new request, so the bundle is loaded
			// from the cache.
			Assert.Single(Server.BundleDownloads);
		}

		// The running Leopardstown race's card: its in-play view goes through the loading scene, which fetches the bundle of the
		// race's scene (Kempton's), to the racecourse.
		private static void WatchTheRunningRace()
		{
			Assert.True(Run(() => RaceCards().Any()));
			UICamera.Click(Child(RaceCards().First(c => Label(c, "racecourseNameLabel").text == "Leopardstown"), "button"));
			Assert.True(Run(() => Find<RaceCourse3DView>() != null));
			Assert.Equal("Kempton", SceneManager.GetActiveScene().name);
		}

		// The game started again on this device, as the next run of the app.
		private void Restart()
		{
			NewLaunch();
			StartGame();
		}

		// The text of the hint pop-up, in whichever corner it shows.
		private static string HintText()
		{
			var popup = Find<HintPopupView>();
			// All the pop-up's labels are joined, so the text compares the same whichever of its
			// labels carries it.
			return popup == null ? "" : string.Concat(popup.GetComponentsInChildren<UILabel>().Select(l => l.text));
		}

		// The race named at the top of the betting view.
		private static string RaceName()
		{
			var betting = Find<RaceBettingView>();
			// The parent check picks the view's own name label rather than a runner row's label of
			// the same name.
			return betting.GetComponentsInChildren<UILabel>().First(l => l.name == "nameLabel" && l.transform.parent == betting.transform).text;
		}

		// The prompt of the tutorial's current step.
		private static string Prompt()
		{
			var tutorial = Find<SimpleTutorialController>();
			// All labels named "prompt" are joined; with no tutorial controller the prompt is
			// empty.
			return tutorial == null ? "" : string.Concat(tutorial.GetComponentsInChildren<UILabel>().Where(l => l.name == "prompt").Select(l => l.text));
		}

		// The runner rows of the betting view.
		private static System.Collections.Generic.IEnumerable<CompetitorViewCommon> Runners(RaceBettingView betting)
		{
			// Rows with an empty number label are skipped, so only the runner rows are returned.
			return betting.GetComponentsInChildren<CompetitorViewCommon>().Where(r => Label(r, "numberLabel").text != "");
		}

		// A race card the player's level may open (not a jackpot race of a higher level).
		private RaceView2 OpenCard()
		{
			// Any course hosting a race whose minimum betting level is above 1 is skipped, even
			// when its card shows another race.
			var locked = Server.Races.Values.Where(r => r.Data.MinLevelToBet > 1).Select(r => r.Course.Name).ToList();
			return RaceCards().First(c => !locked.Contains(Label(c, "racecourseNameLabel").text));
		}

		// The race cards of the upcoming races grid that show a race.
		private static System.Collections.Generic.IEnumerable<RaceView2> RaceCards()
		{
			// The property pattern rejects a missing label and null or empty text, so empty cards
			// are left out.
			return Find<Lobby>().GetComponentsInChildren<RaceView2>().Where(r => Label(r, "racecourseNameLabel")?.text is { Length: > 0 });
		}
	}
}
