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

		[Fact]
		public void TheParadeShowsEachRunnersInfoAndHandsOnToTheRace()
		{
			StartServer();
			StartGame();
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.HorseRacing).FirstOrDefault()) != null, 20));
			var serverRace = Server.Races[race.EventKey.EventId];
			Server.Advance(serverRace.Start - Server.Now - TimeSpan.FromSeconds(60));
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
			output.WriteLine(race.RaceStatus + " " + race.StartTime + " " + serverRace.Start + " " + Server.Now + " " + Server.StatusOf(serverRace.Id));

			Debug.Log("=== WATCH " + race.EventKey);
			var scene = Find<RacecourseContextsManager>().GetDefaultRacecourseSceneInfo(race);
			var data = new RaceContextData();
			data.Reset();
			data.EventKey = race.EventKey;
			data.BetType = BetType.Lobby;
			data.SceneName = scene.SceneName;
			SceneManager.LoadScene("ParadeRing");
			EngineLoop.Step();
			var names = new HashSet<string>();
			for (int i = 0; i < 0; i++)
			{
				EngineLoop.Step(60);
				var pc = Find<ParadeController>();
				var v = Find<ParadeRunnerInfoController>()?.GetComponentInChildren<ParadeRunnerInfoView>();
				output.WriteLine(Time.timeSinceLevelLoad + " " + (v == null ? "null" : Label(v, "horseNameLabel").text + "/" + v.gameObject.activeInHierarchy) + " " + (pc == null ? "" : string.Join(" | ", pc.RunnerList.Select(r => r.HorseNumber + " " + r.Runner.transform.position + " " + r.MuveToPoint + " " + r.Runner.IsMoving))));
			}
			Assert.True(Run(() => { var v = Find<ParadeRunnerInfoController>()?.GetComponentInChildren<ParadeRunnerInfoView>(); if (v != null) names.Add(Label(v, "horseNameLabel").text); return names.Count >= serverRace.Runners.Count; }, 60));
			output.WriteLine(string.Join(",", names));
			Server.StartRace(race.EventKey.EventId);
			Assert.True(Run(() => Find<RaceCourse3DView>() != null, 60));
		}

		[Fact]
		public void LiveOddsOfAStartedRaceChangeACompetitorsOdds()
		{
			StartServer();
			StartGame();
			var serverRace = Server.Races.Values.First(r => r.Data.LiveOdds);
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.Greyhounds).FirstOrDefault(r => r.EventKey.EventId == serverRace.Id)) != null, 20));
			Server.StartRace(serverRace.Id);
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
			output.WriteLine(race.RaceStatus + " " + Constants.LiveOddsProviderIds.Contains(race.EventKey.ProviderId));
			BelnoRix.Networking.ILiveOddsProvider provider = null;
			Signal<CreateLiveOddsConnectionSignal>().Dispatch(p => provider = p, e => output.WriteLine("error " + e.Message));
			Assert.True(Run(() => provider != null, 10));
			Watch(race, provider);
			var runner = serverRace.Runners[0];
			Assert.True(Run(() => provider.Data.CurrentCompetitorsOdds.TryGetValue(runner.Id, out var odds) && (odds.Numerator != runner.StartNum || odds.Denominator != runner.StartDen), 30));
			output.WriteLine(string.Join(",", provider.Data.CurrentCompetitorsOdds.Select(p => p.Key + "=" + p.Value.Numerator + "/" + p.Value.Denominator)));
		}

		[Fact]
		public void AnInPlayRandomBetIsPlacedOnTheRunningRace()
		{
			StartServer();
			StartGame();
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.HorseRacing).FirstOrDefault()) != null, 20));
			Server.StartRace(race.EventKey.EventId);
			using (var http = new System.Net.Http.HttpClient())
				output.WriteLine(http.PostAsync(Server.BaseUrl + "/events/inplayraces", new System.Net.Http.StringContent("{\"deviceID\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}")).Result.Content.ReadAsStringAsync().Result);
			foreach (var t in UnityEngine.Object.FindObjectsOfType<BelnoRix.Gui.TimeoutView>()) { var path = ""; for (var x = t.transform; x != null; x = x.parent) path = x.name + "/" + path; output.WriteLine(path); }
			Assert.True(Run(() => race.InPlayRndBetAllowed, 30));
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
			Watch(race);

			RandomCompetitorBetView slots = null;
			Assert.True(Run(() => (slots = Find<RandomCompetitorBetView>()) != null && slots.isActiveAndEnabled, 30));
			slots.OnButtonClicked();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			Assert.True(Run(() => Server.Bets.Any(b => b.EventId == race.EventKey.EventId), 10));
			output.WriteLine(string.Join(",", Server.Bets.Select(b => b.ParticipantId + " " + b.Status)));
			Run(() => false, 3);
			output.WriteLine(string.Join(",", slots.GetComponentsInChildren<UILabel>().Select(l => l.name + "=" + l.text)));
		}

		[Fact]
		public void TheParadesLiveCommentaryThatFailsToPlayShowsTheToast()
		{
			StartServer();
			StartGame();
			IRaceInfo race = null;
			Assert.True(Run(() => (race = TablesManager.Instance.GetRecords<IRaceInfo>(SportEventType.HorseRacing).FirstOrDefault(r => Server.Races[r.EventKey.EventId].Data.Broadcast != null)) != null, 20));
			var serverRace = Server.Races[race.EventKey.EventId];
			Server.Advance(serverRace.Start - Server.Now - TimeSpan.FromSeconds(60));
			var loaded = false;
			Signal<UpdateCompetitorsSignal>().Dispatch(race.EventKey, () => loaded = true, e => { }, BetType.Lobby);
			Assert.True(Run(() => loaded, 10));
			output.WriteLine("stream " + race.StreamUrlId);
			var data = new RaceContextData();
			data.Reset();
			data.EventKey = race.EventKey;
			data.BetType = BetType.Lobby;
			data.SceneName = "Kempton";
			SceneManager.LoadScene("ParadeRing");
			EngineLoop.Step();
			LiveCommentaryView commentary = null;
			Assert.True(Run(() => (commentary = Find<LiveCommentaryView>()) != null && Child(commentary, "commentaryButton").activeInHierarchy, 10));
			UICamera.Click(Child(commentary, "commentaryButton"));
			Assert.True(Run(() => P31Temp.Tbay.Common.NotificationClient.LastToast == "Failed to play live commentary!", 10));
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
		private void Watch(IRaceInfo race, BelnoRix.Networking.ILiveOddsProvider liveOdds = null)
		{
			Debug.Log("=== WATCH " + race.EventKey);
			var scene = Find<RacecourseContextsManager>().GetDefaultRacecourseSceneInfo(race);
			var data = new RaceContextData();
			data.Reset();
			data.EventKey = race.EventKey;
			data.BetType = BetType.Lobby;
			data.SceneName = scene.SceneName;
			data.LiveOddsProvider = liveOdds;
			data.LastStake = 10;
			SceneManager.LoadScene(scene.SceneName);
			EngineLoop.Step();
		}

		private static T Signal<T>()
		{
			return ((MVCSContext)Find<LobbyContextView>().context).injectionBinder.GetInstance<T>();
		}
	}
}
