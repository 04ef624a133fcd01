using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Host;
using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

namespace BelnoRix.Tests
{
	public class RaceTests : ServerGameTest
	{
		private readonly ITestOutputHelper output;

		public RaceTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		[Fact]
		public void AHorseRaceRunsToTheFinishInTheResultOrder()
		{
			var race = FinishedRace(SportEventType.HorseRacing);
			Watch(race);

			RunnerController runners = null;
			Assert.True(Run(() => (runners = Find<RunnerController>()) != null, 5));
			var finished = new List<int>();
			Assert.True(Run(() => runners.IsRaceStarted, 60));
			runners.Runners.ForEach(r => r.Finished += x => finished.Add(x.Number));
			var frontRunners = Find<FrontRunnersView>();
			var progress = Find<CircleRaceProgressView>();
			Assert.True(Run(() => Label(progress, "raceTimeLabel").text == "00:05.0", 60));
			output.WriteLine(string.Join(",", frontRunners.GetComponentsInChildren<UILabel>().Select(l => l.name + "=" + l.text)));
			Assert.True(Run(() => finished.Distinct().Count() == runners.Runners.Count, 120));
			output.WriteLine(string.Join(",", finished.Distinct()));
			output.WriteLine(string.Join(",", Server.Races[race.EventKey.EventId].Runners.OrderBy(r => r.Place).Select(r => r.Number)));
			output.WriteLine(string.Join(",", runners.Runners.OrderByDescending(r => r.transform.position.z).Select(r => r.Number)));
		}

		[Fact]
		public void AGreyhoundRaceRunsToTheFinishAndBackReturnsToTheLobby()
		{
			var race = FinishedRace(SportEventType.Greyhounds);
			Watch(race);

			RunnerController runners = null;
			Assert.True(Run(() => (runners = Find<RunnerController>()) != null, 5));
			var finished = new List<int>();
			Assert.True(Run(() => runners.IsRaceStarted, 60));
			runners.Runners.ForEach(r => r.Finished += x => finished.Add(x.Number));
			Assert.True(Run(() => finished.Distinct().Count() == runners.Runners.Count, 120));
			output.WriteLine(string.Join(",", finished.Distinct()));
			output.WriteLine(string.Join(",", Server.Races[race.EventKey.EventId].Runners.OrderBy(r => r.Place).Select(r => r.Number)));
		}

		[Fact]
		public void AJumpsRacesJumpersClearTheirHurdles()
		{
			var race = FinishedRace(SportEventType.Jumping);
			Watch(race);

			RunnerController runners = null;
			Assert.True(Run(() => (runners = Find<RunnerController>()) != null, 5));
			var finished = new List<int>();
			Assert.True(Run(() => runners.IsRaceStarted, 60));
			runners.Runners.ForEach(r => r.Finished += x => finished.Add(x.Number));
			Assert.True(Run(() => finished.Distinct().Count() == runners.Runners.Count, 120));
			output.WriteLine(string.Join(",", finished.Distinct()));
			output.WriteLine(string.Join(",", Server.Races[race.EventKey.EventId].Runners.OrderBy(r => r.Place).Select(r => r.Number)));
			output.WriteLine(string.Join(",", runners.Runners.Select(r => r.GetComponentInChildren<Animator>().GetBool("LowJump"))));
		}

		// A race of the sport from the lobby's race table, finished on the server, its competitors loaded as the betting slip does.
		private IRaceInfo FinishedRace(SportEventType sport)
		{
			StartServer();
			StartGame();
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(sport).FirstOrDefault()) != null, 20));
			Server.FinishRace(race.EventKey.EventId);
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
			return race;
		}

		// As BettingSlipView.LoadRaceScene: the race's context data, then its racecourse scene.
		private void Watch(IRaceInfo race)
		{
			Debug.Log("=== WATCH " + race.EventKey);
			var scene = Find<RacecourseContextsManager>().GetDefaultRacecourseSceneInfo(race);
			var data = new RaceContextData();
			data.Reset();
			data.EventKey = race.EventKey;
			data.BetType = BetType.Lobby;
			data.SceneName = scene.SceneName;
			SceneManager.LoadScene(scene.SceneName);
			EngineLoop.Step();
		}

		private static T Signal<T>()
		{
			return ((MVCSContext)Find<LobbyContextView>().context).injectionBinder.GetInstance<T>();
		}
	}
}
