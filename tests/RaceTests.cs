using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Networking;
using P31Temp.Tbay.Common;
using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BelnoRix.Tests
{
	// Watching a race from the lobby: through the betting slip (its watch buttons: the horse race, the parade; an in-play
	// race's card); the other runs with the race's competitors loaded by the game's own command and the racecourse loaded
	// as the slip does.
	public class RaceTests : ServerGameTest
	{
		[Fact]
		public void AHorseRaceWatchedFromTheSlipsResultsRunsToTheFinishInTheResultOrder()
		{
			var race = BetOnKempton();
			Server.FinishRace(race.Id);
			// The slip's results window offers to watch the finished race.
			RaceResultsView results = null;
			Assert.True(Run(() => (results = Find<BettingSlipView>().GetComponentInChildren<RaceResultsView>()) != null && Child(results, "viewRaceButton").activeInHierarchy, 60));
			UICamera.Click(Child(results, "viewRaceButton"));

			var runners = Started();
			Assert.Equal("Kempton", SceneManager.GetActiveScene().name);
			var finished = Finishes(runners);
			var progress = Find<CircleRaceProgressView>();
			Assert.True(Run(() => Label(progress, "raceTimeLabel").text == "00:05.5", 30));
			// The front runners view shows the runners in front: its first badge is the leader.
			var leader = Label(Find<FrontRunnersView>().GetComponentsInChildren<FrontRunnerView>().First(v => Label(v, "positionLabel").text == "1"), "numberLabel").text;
			Assert.True(runners.Runners.First(r => r.Number.ToString() == leader).transform.position.z >= runners.Runners.Max(r => r.transform.position.z) - 1f);

			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.Id), finished);
		}

		[Fact]
		public void AGreyhoundRaceRunsToTheFinishAndBackReturnsToTheLobby()
		{
			var race = Lobby(SportEventType.Greyhounds, r => true, true);
			Watch(race, race.SceneName());

			var runners = Started();
			var finished = Finishes(runners);
			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.EventKey.EventId), finished);

			UICamera.Click(Child(Find<RaceCourse3DView>(), "backButton"));
			Assert.True(Run(() => Find<TopBarView>() != null && Label(Find<TopBarView>(), "coinsLabel").text == "10000", 20));
		}

		[Fact]
		public void ATrottingRaceRunsToTheFinishInTheResultOrder()
		{
			var race = Lobby(SportEventType.Trotting, r => true, true);
			Watch(race, race.SceneName());

			var runners = Started();
			var finished = Finishes(runners);
			Assert.True(Run(() => finished.Count == runners.Runners.Count, 30));
			Assert.Equal(ResultOrder(race.EventKey.EventId), finished);
		}

		[Fact]
		public void AJumpsRacesJumpersClearTheirHurdles()
		{
			var race = Lobby(SportEventType.Jumping, r => true, true);
			Watch(race, race.SceneName());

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
			Assert.Equal(ResultOrder(race.EventKey.EventId), finished);
		}

		[Fact]
		public void WatchingFromTheSlipBeforeTheStartShowsTheParadeThenTheRace()
		{
			var race = BetOnKempton();
			var before = Find<BettingSlipView>().GetComponentInChildren<BeforeTheRaceView>();
			Assert.True(Run(() => Child(before, "viewHorsesButton").activeInHierarchy, 20));
			UICamera.Click(Child(before, "viewHorsesButton"));
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "ParadeRing", 10));

			var names = new HashSet<string>();
			Assert.True(Run(() =>
			{
				names.Add(Label(Find<ParadeRunnerInfoController>().GetComponentInChildren<ParadeRunnerInfoView>(), "horseNameLabel").text);
				return race.Runners.All(r => names.Contains(r.Data.Name));
			}, 30));

			Server.StartRace(race.Id);
			Assert.True(Run(() => Find<RunnerController>() != null && Find<RunnerController>().IsRaceStarted, 30));
			Assert.Equal("Kempton", SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LiveOddsOfAStartedRaceChangeACompetitorsOdds()
		{
			var race = Lobby(SportEventType.Greyhounds, r => Server.Races[r.EventKey.EventId].Data.LiveOdds, false);
			Server.StartRace(race.EventKey.EventId);
			LoadCompetitors(race);
			Assert.Equal(RaceStatus.Started, race.RaceStatus);
			ILiveOddsProvider provider = null;
			Signal<CreateLiveOddsConnectionSignal>().Dispatch(p => provider = p, e => { });
			Assert.True(Run(() => provider != null, 10));
			Watch(race, race.SceneName(), provider);

			Started();
			var runner = Server.Races[race.EventKey.EventId].Runners[0];
			ILiveOdds odds = null;
			Assert.True(Run(() => provider.Data.CurrentCompetitorsOdds.TryGetValue(runner.Id, out odds) && odds.Numerator * runner.StartDen != runner.StartNum * odds.Denominator, 20));
		}

		[Fact]
		public void AnInPlayRandomBetIsPlacedOnTheRunningRace()
		{
			// The started race's card opened: with no bet on it, its slip loads the race.
			var race = OpenKempton(true);
			Assert.True(Run(() => SceneManager.GetActiveScene().name == "Kempton", 30));

			RandomCompetitorBetView slots = null;
			Assert.True(Run(() => (slots = Find<RandomCompetitorBetView>()) != null && slots.isActiveAndEnabled, 30));
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			var coins = player.Coins;
			// The slot machine's lever: its button calls OnButtonClicked.
			slots.OnButtonClicked();
			List<GameServer.Bet> bets = null;
			Assert.True(Run(() =>
			{
				lock (Server.Sync)
					bets = Server.Bets.Where(b => b.EventId == race.Id).ToList();
				return bets.Any();
			}, 10));
			Assert.Equal(UnityLibrary.Additions.Singletone<Constants>.Instance.GetMaxBetCount(BetType.Lobby, race.Runners.Count), bets.Count);
			Assert.All(bets, b => Assert.Equal(10, b.Stake));
			Assert.Equal(coins - 10 * bets.Count, player.Coins);
		}

		[Fact]
		public void TheParadesLiveCommentaryThatFailsToPlayShowsTheToast()
		{
			var race = Lobby(SportEventType.HorseRacing, r => Server.Races[r.EventKey.EventId].Data.Broadcast != null, false);
			Watch(race, "ParadeRing");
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
			var race = Lobby(SportEventType.Trotting, r => true, true);
			Watch(race, race.SceneName());

			var runners = Started();
			FrontRunnersView frontRunners = null;
			Assert.True(Run(() => (frontRunners = Find<FrontRunnersView>()) != null && Child(frontRunners, "content").activeSelf, 30));
			UICamera.Click(Child(frontRunners, "selectableModeButton"));
			var badge = frontRunners.GetComponentsInChildren<FrontRunnerView>().First(v => Label(v, "positionLabel").text == "2");
			var number = Label(badge, "numberLabel").text;
			UICamera.Click(badge.gameObject);
			Assert.All(runners.Runners, r => Assert.Equal(r.Number.ToString() == number, Child(r, "firstPersonCamera").activeSelf));
		}

		// The lobby's first race of the sport that fits, from the server; finished (with its result) or a minute before its
		// start, its competitors loaded as the race's betting view does.
		private IRaceInfo Lobby(SportEventType sport, Func<IRaceInfo, bool> fits, bool finished)
		{
			StartServer();
			StartGame();
			// Logged in, the lobby's tables updated from this server.
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000" && !Child(Find<ClientView>(), "view").activeSelf, 20));
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(sport).FirstOrDefault(fits)) != null, 20));
			var serverRace = Server.Races[race.EventKey.EventId];
			if (finished)
				Server.FinishRace(serverRace.Id);
			else if (serverRace.Start - Server.Now > TimeSpan.FromMinutes(1))
				Server.Advance(serverRace.Start - Server.Now - TimeSpan.FromMinutes(1));
			LoadCompetitors(race);
			return race;
		}

		// From the lobby: the first Kempton race's card opened (once the game sees it in play, if started).
		private GameServer.Race OpenKempton(bool started)
		{
			StartServer();
			StartGame();
			RaceView2 card = null;
			Assert.True(Run(() => (card = Find<UpcomingRacesView>()?.GetComponentsInChildren<RaceView2>().FirstOrDefault(v => Label(v, "racecourseNameLabel").text == "Kempton")) != null, 20));
			var race = Server.Races.Values.Where(r => r.Course.Name == "Kempton" && r.Sport == 1).OrderBy(r => r.Start).First();
			if (started)
			{
				Server.StartRace(race.Id);
				Assert.True(Run(() => TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.HorseRacing).First(r => r.EventKey.EventId == race.Id).InPlayRndBetAllowed, 30));
			}
			UICamera.Click(Child(card, "button"));
			return race;
		}

		// The first Kempton race opened and a bet placed on its first runner.
		private GameServer.Race BetOnKempton()
		{
			var race = OpenKempton(false);
			CompetitorViewCommon[] rows = null;
			Assert.True(Run(() => Find<RaceBettingView>() != null && (rows = Find<RaceBettingView>().GetComponentsInChildren<CompetitorViewCommon>()).Any(), 20));
			UICamera.Click(Child(rows[0], "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));
			Assert.True(Run(() => Server.Bets.Count == 1, 20));
			return race;
		}

		private void LoadCompetitors(IRaceInfo race)
		{
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
		}

		// As BettingSlipView.LoadRaceScene: the race's context data (a stake of 10), then the scene.
		private static void Watch(IRaceInfo race, string scene, ILiveOddsProvider liveOdds = null)
		{
			var data = new RaceContextData();
			data.Reset();
			data.EventKey = race.EventKey;
			data.BetType = BetType.Lobby;
			data.LastStake = 10;
			data.SceneName = race.SceneName();
			data.LiveOddsProvider = liveOdds;
			SceneManager.LoadScene(scene);
			EngineLoop.Step();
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

		private static T Signal<T>()
		{
			return ((MVCSContext)Find<LobbyContextView>().context).injectionBinder.GetInstance<T>();
		}
	}

	internal static class RaceInfoExtensions
	{
		// The racecourse scene the lobby's racecourse contexts give the race.
		public static string SceneName(this IRaceInfo race)
		{
			return UnityEngine.Object.FindObjectOfType<RacecourseContextsManager>().GetDefaultRacecourseSceneInfo(race).SceneName;
		}
	}
}
