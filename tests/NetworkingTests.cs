using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Networking;
using BelnoRix.Tutorial;
using strange.extensions.context.impl;
using UnityEngine;
using UnityLibrary.Network;
using Xunit;

namespace BelnoRix.Tests
{
	// The game's clients as MainContext builds them: the real Client against the server stand-in, the offline stub
	// (the tutorial's client) from its test data; bets, the server's refusals, live odds.
	public class NetworkingTests : ServerGameTest
	{
		public override void Dispose()
		{
			SimpleTutorialController.isStarted = false;
			base.Dispose();
		}

		[Fact]
		public void UnderMaintenanceTheClientFailsAndShowsTheServerUnavailable()
		{
			StartServer();
			Server.Maintenance = true;
			StartGame();

			var clientView = Find<ClientView>();
			Assert.True(Run(() => Label(clientView, "label").text == "SERVER IS TEMPORARILY UNAVAILABLE"));
			var client = Get<IBelnoRixClient>();
			Assert.Equal(ClientState.Failed, client.State);
			Assert.True(client.IsServeUnavailable);
			Assert.False(client.HasApiConflict);
		}

		[Fact]
		public void ANewerServerApiAsksForAnUpdate()
		{
			StartServer();
			Server.ApiVersion = 61;
			StartGame();

			var clientView = Find<ClientView>();
			Assert.True(Run(() => Label(clientView, "label").text == "PROGRAM UPDATE REQUIRED"));
			var client = Get<IBelnoRixClient>();
			Assert.True(client.HasApiConflict);
			Assert.False(client.IsServeUnavailable);
		}

		[Fact]
		public void TheServersLiveOddsOfAStartedRaceReachTheProvider()
		{
			StartServer();
			StartGame();
			var client = Get<IBelnoRixClient>();
			Assert.True(Run(() => client.State == ClientState.Connected && !Child(Find<ClientView>(), "view").activeSelf));
			GameServer.Race race;
			lock (Server.Sync)
			{
				race = Server.Races.Values.First(r => r.StatusAt(Server.Now) == GameServer.RaceStatus.Waiting);
			}
			var eventKey = new SportEventKey((SportEventType)race.Sport, race.Id, 1);
			Server.StartRace(race.Id);

			var provider = Connect();
			Assert.Equal(SocketConnectionState.Open, provider.ConnectionState);
			var activated = false;
			string error = null;
			Assert.True(provider.Activate(eventKey, () => activated = true, e => error = e));
			// While the race runs the server pushes each runner's drifting price every two seconds; the provider follows it.
			Assert.True(Run(() => activated && provider.Data.CompetitorsOdds.Count == race.Runners.Count && provider.Data.CompetitorsOdds.Values.All(h => h.Count >= 2)));
			Assert.Null(error);
			Assert.Equal(LiveOddsProviderActivationState.Active, provider.ActivationState);
			Assert.True(Run(() =>
			{
				lock (Server.Sync)
				{
					var current = provider.Data.CurrentCompetitorsOdds;
					return race.Runners.All(r => current[r.Id].Numerator == r.Num && current[r.Id].Denominator == r.Den);
				}
			}));
			provider.Release();
			Assert.True(Run(() => provider.ConnectionState == SocketConnectionState.Closed));
		}

		[Fact]
		public void TheStubSettlesABetOnARunnerPlacedOneToThreeAsWon()
		{
			var eventKey = StartStubGameWithItsRace();
			var tables = Get<IHPTablesManager>();

			// Runner 105 finishes third, 102 fourth (testData).
			var bet = new BetRequestData(eventKey, BetType.Lobby);
			foreach (var id in new[] { 105L, 102L })
			{
				var runner = tables.GetRecord<ICompetitorInfo>(new SportEventItemKey(eventKey, id));
				bet.AddBetData(runner.Key, (int)runner.WinNumerator, (int)runner.WinDenominator, 100);
			}
			var results = new List<PlaceBetResult>();
			Get<PlaceBetSignal>().Dispatch(bet, 2, results.Add);
			Assert.True(Run(() => results.Any()));
			Assert.Equal(PlaceBetResult.Success, results[0]);
			var bets = tables.GetTable<BetTable>().Data.ToDictionary(b => b.CompetitorKey.ItemId, b => b.BetStatus);
			Assert.Equal(BetStatus.Won, bets[105]);
			Assert.Equal(BetStatus.Lost, bets[102]);
		}

		[Fact]
		public void TheStubKeepsTheBetsOfEarlierPlacements()
		{
			var eventKey = StartStubGameWithItsRace();
			var tables = Get<IHPTablesManager>();

			// Two placements in one session, one runner each: both bets stay in the table.
			var results = new List<PlaceBetResult>();
			foreach (var id in new[] { 105L, 102L })
			{
				var runner = tables.GetRecord<ICompetitorInfo>(new SportEventItemKey(eventKey, id));
				var bet = new BetRequestData(eventKey, BetType.Lobby);
				bet.AddBetData(runner.Key, (int)runner.WinNumerator, (int)runner.WinDenominator, 100);
				Get<PlaceBetSignal>().Dispatch(bet, 1, results.Add);
				Assert.True(Run(() => results.Count == (id == 105L ? 1 : 2)));
			}
			Assert.All(results, r => Assert.Equal(PlaceBetResult.Success, r));
			Assert.Equal(new[] { 102L, 105L }, tables.GetTable<BetTable>().Data.Select(b => b.CompetitorKey.ItemId).OrderBy(i => i));
		}

		[Fact]
		public void TheStubsProviderReplaysTheFakeLiveOddsForItsRace()
		{
			var eventKey = StartStubGameWithItsRace();

			var provider = Connect();
			Assert.True(provider.Activate(eventKey, null, null));
			Assert.True(Run(() => provider.Data.CurrentCompetitorsOdds.Count == 4));
			// liveOddsFakeData: {ID_1}..{ID_4} are the race's first four runners; the last point of each history is current.
			var current = provider.Data.CurrentCompetitorsOdds;
			Assert.Equal(new[] { "7/4", "4/1", "3/1", "11/2" }, new[] { 101L, 102, 103, 104 }.Select(id => current[id].Numerator + "/" + current[id].Denominator));
		}

		// The game started on the offline stub (as while the tutorial runs): the lobby logs in to it.
		private void StartStubGame()
		{
			SimpleTutorialController.isStarted = true;
			StartGame();
			var client = Get<IBelnoRixClient>();
			Assert.IsType<BelnoRixClientStub>(client);
			Assert.True(Run(() => client.State == ClientState.Connected));
		}

		// The stub game with its race's runners loaded, as the lobby asks for them (UpdateCompetitorsSignal).
		private SportEventKey StartStubGameWithItsRace()
		{
			StartStubGame();
			var eventKey = new SportEventKey(SportEventType.HorseRacing, 900001, 1);
			var updated = false;
			Get<UpdateCompetitorsSignal>().Dispatch(eventKey, () => updated = true, null, BetType.Lobby);
			Assert.True(Run(() => updated));
			return eventKey;
		}

		// A live odds connection as the game asks for one (CreateLiveOddsConnectionSignal), open.
		private static ILiveOddsProvider Connect()
		{
			ILiveOddsProvider provider = null;
			IHttpError error = null;
			Get<CreateLiveOddsConnectionSignal>().Dispatch(p => provider = p, e => error = e);
			Assert.True(Run(() => provider != null || error != null));
			Assert.Null(error);
			return provider;
		}

		// What the lobby's context hands out.
		private static T Get<T>()
		{
			return (T)((MVCSContext)Find<LobbyContextView>().context).injectionBinder.GetInstance(typeof(T));
		}
	}
}
