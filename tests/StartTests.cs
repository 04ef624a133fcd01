/*
 * Start-up tests against the local game server. With the server running, the top bar and race grid
 * must show its data. Without it, a failure message and reconnect button appear, and reconnecting
 * once the server starts loads the player.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using UnityEngine;
using Xunit;

namespace BelnoRix.Tests
{
	public class StartTests : ServerGameTest
	{
		[Fact]
		public void TheLobbyLogsInAndShowsTheServersPlayerAndRaces()
		{
			StartServer();
			StartGame();

			var topBar = Find<TopBarView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));
			// The server keys players by the device identifier, so this ties the shown coins to
			// the logged-in player's record.
			Assert.Equal(Server.Players[SystemInfo.deviceUniqueIdentifier].Coins.ToString(), Label(topBar, "coinsLabel").text);
			Assert.Equal("1 LVL", Label(topBar, "levelLabel").text);

			Assert.True(Run(() => !Child(Find<ClientView>(), "view").activeSelf && RacecourseNames().Any()));
			Assert.False(Label(Find<ClientView>(), "label").gameObject.activeInHierarchy);
			var upcoming = Server.Races.Values.Select(r => r.Course.Name).ToList();
			Assert.All(RacecourseNames(), name => Assert.Contains(name, upcoming));
		}

		[Fact]
		public void WithoutTheServerTheClientViewOffersAReconnectThatRetries()
		{
			StartGame();

			var clientView = Find<ClientView>();
			Assert.True(Run(() => Label(clientView, "label").text == "CONNECTION TO SERVER FAILED"));
			Assert.True(Child(clientView, "reconnectButton").activeSelf);

			// The server starts only after the failure, so a successful load proves the button
			// makes a fresh attempt.
			StartServer();
			UICamera.Click(Child(clientView, "reconnectButton"));
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
		}

		// The racecourses on the race cards of the upcoming races grid.
		private static IEnumerable<string> RacecourseNames()
		{
			// Inactive labels are included and empty ones skipped; Distinct collapses cards that
			// share a course.
			return Find<UpcomingRacesView>().GetComponentsInChildren<UILabel>(true)
				.Where(l => l.name == "racecourseNameLabel" && l.text != "").Select(l => l.text).Distinct().ToList();
		}
	}
}
