using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Host;
using P31Temp.Tbay.Common;
using UnityEngine;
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

			Assert.True(Run(() => AppsFlyer.LastEvent == "launched" && FlurryAndroid.LastEvent == "launched"));
			Assert.True(Run(() => RaceCards().Any()));
			UICamera.Click(Child(RaceCards().First(), "button"));
			Assert.True(Run(() => AppsFlyer.LastEvent == "odds_view" && FlurryAndroid.LastEvent == "odds_view"));
		}

		[Fact]
		public void ThePushTokenOfTheNotificationPlugInIsSentToTheServerOnceLoggedIn()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => Server.Players.TryGetValue(SystemInfo.deviceUniqueIdentifier, out var player) && player.PushToken != null));
			Assert.True(NotificationClient.IsRegistered(false));
		}

		[Fact]
		public void WithTooltipsSwitchedOffNoHintShows()
		{
			PlayerPrefs.SetInt("tooltipsEnabled", 0);
			StartServer();
			StartGame();

			Assert.True(Run(() => RaceCards().Any()));
			Run(() => false, 2);
			Assert.Equal("", HintText());
		}

		[Fact]
		public void TheDebugHudLoadsOnceOverTheLobbyAndDrawsNothing()
		{
			StartServer();
			StartGame();

			Assert.True(Run(() => Find<HUD>() != null));
			var hud = Find<HUD>();
			var contexts = ((IContextContainer)Find<LobbyContextView>().context).ContextList;
			Assert.Contains(Find<HudContextView>().context, contexts);
			Assert.NotNull(hud.GetComponent<ConsoleGui>());
			Run(() => false, 1);
			Assert.Single(Object.FindObjectsOfType<HUD>());
			Assert.False(DebugManager.IsDebugMode);
		}

		// The game started again on this device, as the next run of the app.
		private void Restart()
		{
			EngineLoop.Reset();
			Scenes.Register();
			StartGame();
		}

		// The text of the hint pop-up, in whichever corner it shows.
		private static string HintText()
		{
			var popup = Find<HintPopupView>();
			return popup == null ? "" : string.Concat(popup.GetComponentsInChildren<UILabel>().Select(l => l.text));
		}

		// The race cards of the upcoming races grid that show a race.
		private static System.Collections.Generic.IEnumerable<RaceView2> RaceCards()
		{
			return Find<Lobby>().GetComponentsInChildren<RaceView2>().Where(r => Label(r, "racecourseNameLabel")?.text is { Length: > 0 });
		}
	}
}
