using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using P31Temp.Tbay.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BelnoRix.Tests
{
	// Watching a race as a user does: the race's card opened from the lobby and a bet placed on the slip, then the slip's watch
	// buttons (the parade before the start, the results window's once finished) or the card of the race once Live; an in-play
	// race's card. The live-odds test hands its race a connection (the slip opens none by itself).
	public class RaceTests : ServerGameTest
	{
		[Fact]
		public void AHorseRaceWatchedFromTheSlipsResultsRunsToTheFinishThenItsResultsWindowCollects()
		{
			var race = BetOn("Kempton", SportEventType.HorseRacing);
			WatchFinished(race);

			var runners = Started();
			Assert.Equal("Kempton", SceneManager.GetActiveScene().name);
			// Each jockey wears the shirt colour the server sends.
			Assert.All(runners.Runners, r => Assert.Equal(TablesManager.Instance.GetRecord<ColorRecord.Info>(race.Runners.Single(s => s.Number == r.Number).Data.Shirt).Color, r.MainColor));
			var finished = Finishes(runners);
			var progress = Find<CircleRaceProgressView>();
			Assert.True(Run(() => Label(progress, "raceTimeLabel").text == "00:05.5", 30));
			// The front runners view shows the runners in front: its first badge is the leader.
			var leader = Label(Find<FrontRunnersView>().GetComponentsInChildren<FrontRunnerView>().First(v => Label(v, "positionLabel").text == "1"), "numberLabel").text;
			Assert.True(runners.Runners.First(r => r.Number.ToString() == leader).transform.position.z >= runners.Runners.Max(r => r.transform.position.z) - 1f);

			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.Id), finished);

			// After the replay its results window: the won bet collected, its coins fly, then the lobby shows them.
			var replayed = false;
			runners.ReplayStarted += () => replayed = true;
			RaceResultsView results = null;
			Assert.True(Run(() => (results = Find<RaceResultsView>()) != null && Child(results, "collectButton").activeInHierarchy && Label(results, "nameLabel").text != "", 60));
			Assert.True(replayed);
			var winner = race.Runners.First(r => r.Place == 1);
			Assert.Equal(winner.Data.Name + "(" + winner.Number + ")", Label(results, "nameLabel").text);
			var coins = Player().Coins;
			UICamera.Click(Child(results, "collectButton"));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Lobby" && Find<TopBarView>() != null, 30));
			Assert.True(Player().Coins > coins);
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == Player().Coins.ToString(), 20));
			Assert.Equal(GameServer.BetStatus.Closed, Server.Bets.Single().Status);
		}

		[Fact]
		public void AGreyhoundRaceWatchedFromItsCardOnceLiveRunsToTheFinishAndBackReturnsToTheLobby()
		{
			var race = BetOn("Romford", SportEventType.Greyhounds);
			WatchLive(race);

			var runners = Started();
			var finished = Finishes(runners);
			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.Id), finished);

			UICamera.Click(Child(Find<RaceCourse3DView>(), "backButton"));
			Assert.True(Run(() => Find<TopBarView>() != null && Label(Find<TopBarView>(), "coinsLabel").text == Player().Coins.ToString(), 20));
		}

		[Fact]
		public void ATrottingRaceRunsToTheFinishInTheResultOrderAndItsResultsLeaveForTheLobbyAfterTheBackDelay()
		{
			var race = BetOn("Solvalla", SportEventType.Trotting);
			WatchFinished(race);

			var runners = Started();
			var finished = Finishes(runners);
			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.Id), finished);

			// Its results window shown, nothing collected: the view's back delay (180 s) returns to the lobby.
			Assert.True(Run(() => Find<RaceResultsView>() != null, 60));
			var shown = Time.time;
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Lobby" && Find<TopBarView>() != null, 120));
			Assert.InRange(Time.time - shown, 179f, 185f);
		}

		[Fact]
		public void AJumpsRacesJumpersClearTheirHurdles()
		{
			var race = BetOn("Cheltenham", SportEventType.Jumping);
			WatchLive(race);

			var runners = Started();
			var finished = Finishes(runners);
			// Each jump's trigger is taken as the animator would take it, and counted.
			var jumps = runners.Runners.ToDictionary(r => r, r => 0);
			Assert.True(Run(() =>
			{
				foreach (var animator in runners.Runners.SelectMany(r => r.GetComponentsInChildren<Animator>()).Where(a => a.GetBool("LowJump")))
				{
					jumps[animator.GetComponentInParent<Runner>()]++;
					animator.SetBool("LowJump", false);
				}
				return finished.Count == runners.Runners.Count;
			}, 30));
			Assert.All(jumps.Values, count => Assert.Equal(2, count));
			Assert.Equal(ResultOrder(race.Id), finished);
		}

		[Fact]
		public void WatchingFromTheSlipBeforeTheStartShowsTheParadeThenTheRaceInTheServersOrder()
		{
			var race = BetOn("Kempton", SportEventType.HorseRacing);
			WatchParade();

			var names = new HashSet<string>();
			Assert.True(Run(() =>
			{
				names.Add(Label(Find<ParadeRunnerInfoController>().GetComponentInChildren<ParadeRunnerInfoView>(), "horseNameLabel").text);
				return race.Runners.All(r => names.Contains(r.Data.Name));
			}, 30));

			// The race goes Live: the parade hands on to the race, which runs in the server's result.
			Server.StartRace(race.Id);
			var runners = Started();
			Assert.Equal("Kempton", SceneManager.GetActiveScene().name);
			var finished = Finishes(runners);
			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.Id), finished);
			Assert.NotEqual(finished.OrderBy(n => n), finished);
		}

		[Fact]
		public void AnInPlayRandomBetIsPlacedByTheSlotMachinesLever()
		{
			// The started race's card opened: with no bet on it, its slip loads the race.
			var race = OpenInPlayKempton();
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Kempton", 30));

			RandomCompetitorBetView slots = null;
			Assert.True(Run(() => (slots = Find<RandomCompetitorBetView>()) != null && slots.isActiveAndEnabled, 30));
			var coins = Player().Coins;
			Assert.True(UICamera.Click(Child(slots, "button")));
			List<GameServer.Bet> bets = null;
			Assert.True(Run(() =>
			{
				lock (Server.Sync)
					bets = Server.Bets.Where(b => b.EventId == race.Id).ToList();
				return bets.Any();
			}, 10));
			Assert.Equal(UnityLibrary.Additions.Singletone<Constants>.Instance.GetMaxBetCount(BetType.Lobby, race.Runners.Count), bets.Count);
			Assert.All(bets, b => Assert.Equal(10, b.Stake));
			Assert.Equal(coins - 10 * bets.Count, Player().Coins);

			// The reels stop on the runners bet on, then the machine hides and the started race's overlays show.
			var shown = new List<string>();
			Assert.True(Run(() =>
			{
				if (slots != null && slots.isActiveAndEnabled)
					shown = slots.GetComponentsInChildren<RandomCompetitorView>().Select(reel => Label(reel.GetComponentInChildren<InplayCompetitorViewBase>(), "nameLabel").text).ToList();
				return slots == null && Find<FrontRunnersView>() != null;
			}, 30));
			Assert.Equal(bets.Select(b => race.Runners.Single(r => r.Id == b.ParticipantId).Data.Name).OrderBy(n => n), shown.OrderBy(n => n));
			Assert.NotNull(Find<CircleRaceProgressView>());
		}

		[Fact]
		public void WithoutAPullTheSlotMachinesCountdownReturnsToTheLobby()
		{
			OpenInPlayKempton();
			Assert.True(Run(() => Find<RandomCompetitorBetView>() != null && Find<RandomCompetitorBetView>().isActiveAndEnabled, 60));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Lobby" && Find<TopBarView>() != null, 30));
			Assert.Empty(Server.Bets);
		}

		[Fact]
		public void TheParadesLiveCommentaryThatFailsToPlayShowsTheToast()
		{
			BetOn("Kempton", SportEventType.HorseRacing);
			WatchParade();
			var streams = new List<string>();
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (message.StartsWith("AudioStreamer trying to start stream for"))
					streams.Add(message);
			};

			LiveCommentaryView commentary = null;
			Assert.True(Run(() => (commentary = Find<LiveCommentaryView>()) != null && Child(commentary, "commentaryButton").activeInHierarchy, 10));
			UICamera.Click(Child(commentary, "commentaryButton"));
			Assert.True(Run(() => NotificationClient.LastToast == "Failed to play live commentary!", 10));
			Assert.Equal("AudioStreamer trying to start stream for '" + Server.Data.Broadcasts["1"] + "'...", streams.Single());
		}

		[Fact]
		public void SelectingAFrontRunnerMakesTheCamerasFollowIt()
		{
			WatchFinished(BetOn("Solvalla", SportEventType.Trotting));

			var runners = Started();
			FrontRunnersView frontRunners = null;
			Assert.True(Run(() => (frontRunners = Find<FrontRunnersView>()) != null && Child(frontRunners, "content").activeSelf, 30));
			UICamera.Click(Child(frontRunners, "selectableModeButton"));
			var badge = frontRunners.GetComponentsInChildren<FrontRunnerView>().First(v => Label(v, "positionLabel").text == "2");
			var number = Label(badge, "numberLabel").text;
			UICamera.Click(badge.gameObject);
			Assert.All(runners.Runners, r => Assert.Equal(r.Number.ToString() == number, Child(r, "firstPersonCamera").activeSelf));
		}

		// From the lobby: the card of the racecourse's first race of the sport opened, and a bet placed on the server's winner.
		private GameServer.Race BetOn(string course, SportEventType sport)
		{
			StartServer();
			StartGame();
			var race = Server.Races.Values.Where(r => r.Course.Name == course && r.Sport == (int)sport).OrderBy(r => r.Start).First();
			OpenCard(course);
			CompetitorViewCommon row = null;
			var winner = race.Runners.First(r => r.Place == 1).Data.Name;
			Assert.True(Run(() => Find<RaceBettingView>() != null && (row = Find<RaceBettingView>().GetComponentsInChildren<CompetitorViewCommon>()
				.FirstOrDefault(v => v.GetComponentsInChildren<UILabel>().Any(l => l.name.EndsWith("NameLabel") && l.text == winner))) != null, 20));
			UICamera.Click(Child(row, "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));
			Assert.True(Run(() => Server.Bets.Count == 1, 20));
			return race;
		}

		// The first Kempton race in play: its card opened once the game sees the race in play.
		private GameServer.Race OpenInPlayKempton()
		{
			StartServer();
			StartGame();
			var race = Server.Races.Values.Where(r => r.Course.Name == "Kempton" && r.Sport == 1).OrderBy(r => r.Start).First();
			Server.StartRace(race.Id);
			Assert.True(Run(() => TablesManager.Instance != null && TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.HorseRacing).Any(r => r.EventKey.EventId == race.Id && r.InPlayRndBetAllowed), 30));
			OpenCard("Kempton");
			return race;
		}

		private static void OpenCard(string course)
		{
			RaceView2 card = null;
			Assert.True(Run(() => (card = Find<UpcomingRacesView>()?.GetComponentsInChildren<RaceView2>().FirstOrDefault(v => Label(v, "racecourseNameLabel").text == course)) != null, 20));
			UICamera.Click(Child(card, "button"));
		}

		// The race finishes: the slip's results window offers to watch it.
		private void WatchFinished(GameServer.Race race)
		{
			Server.FinishRace(race.Id);
			RaceResultsView results = null;
			Assert.True(Run(() => (results = Find<BettingSlipView>().GetComponentInChildren<RaceResultsView>()) != null && Child(results, "viewRaceButton").activeInHierarchy, 60));
			UICamera.Click(Child(results, "viewRaceButton"));
		}

		// The slip closed, the race goes Live (its result known, the bet settled): its card opened again, the slip loads the race.
		private void WatchLive(GameServer.Race race)
		{
			UICamera.Click(Child(Find<RaceBettingView>(), "cancelButton"));
			Server.StartRace(race.Id);
			Assert.True(Run(() => TablesManager.Instance.GetRecords<BetRecord.Info>().Any(b => b.BetStatus != BetStatus.Waiting), 30));
			OpenCard(race.Course.Name);
		}

		// Before the start the slip's view-horses button shows the parade.
		private static void WatchParade()
		{
			var before = Find<BettingSlipView>().GetComponentInChildren<BeforeTheRaceView>();
			Assert.True(Run(() => Child(before, "viewHorsesButton").activeInHierarchy, 20));
			UICamera.Click(Child(before, "viewHorsesButton"));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "ParadeRing", 10));
		}

		private GameServer.Player Player()
		{
			return Server.Players[SystemInfo.deviceUniqueIdentifier];
		}

		private static RunnerController Started()
		{
			RunnerController runners = null;
			Assert.True(Run(() => (runners = UnityEngine.Object.FindObjectsOfType<RunnerController>().FirstOrDefault(r => r.IsRaceStarted)) != null, 30));
			return runners;
		}

		// The runners' numbers in the order they cross the finish line.
		private static List<int> Finishes(RunnerController runners)
		{
			var finished = new List<int>();
			runners.Runners.ForEach(r => r.Finished += x =>
			{
				if (!finished.Contains(x.Number))
					finished.Add(x.Number);
			});
			return finished;
		}

		private List<int> ResultOrder(long race)
		{
			return Server.Races[race].Runners.OrderBy(r => r.Place).Select(r => r.Number).ToList();
		}
	}
}
