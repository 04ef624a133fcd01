/*
 * Drives the whole lobby from a started server and a started game through clicks on its UI, and
 * checks both the labels on screen and the server's player records. Each test runs in this order:
 * start the server, optionally seed server data or players, start the game, wait for the lobby,
 * then act. The private helpers find views and their children, wait on conditions with Run, and
 * read the Facebook account data file. Purchases, sign-ins and notifications go through the
 * billing, Facebook and notification clients, and the constructor and Dispose reset these between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelnoRix.Gui;
using BelnoRix.Hint;
using BelnoRix.Networking;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using OnePF;
using P31Temp.Tbay.Common;
using UnityEngine;
using UnityLibrary.Helpers.NGUI;
using Xunit;

namespace BelnoRix.Tests
{
	// The lobby's services from the host's start: coin store, bonuses, leaders, settings, updates.
	public class LobbyServiceTests : ServerGameTest
	{
		public LobbyServiceTests()
		{
			// Clears notifications left over from an earlier test, so that asserts waiting for
			// LastNotify to become non-null only see this test's message.
			NotificationClient.ClearAllNotifications();
		}

		/// <summary>
		/// Resets the billing answer and logs out of Facebook before the base teardown, so each
		/// test starts signed out; tests that set no paid answer see the payment declined.
		/// </summary>
		public override void Dispose()
		{
			OpenIAB.StandInReset();
			FB.LogOut();
			base.Dispose();
		}

		[Fact]
		public void ABuyTheStoreRefusesShowsTheStoresErrorAndLeavesTheCoins()
		{
			StartServer();
			StartGame();
			var topBar = Find<TopBarView>();
			// Every test starts from a balance of 10000 coins, so this wait is also the sign that
			// the player's data has arrived.
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));

			var store = OpenCoinStore();
			// The four tiles are read in layout order, largest pack first; OpenCoinStore has
			// already waited until all four have their coin labels filled.
			Assert.Equal(new[] { "30000", "12000", "5500", "1000" }, Packs(store).Select(p => Label(p, "coinsLabel").text));
			Assert.Equal("$0.99", Label(Pack(store, "1000"), "priceLabel").text);
			// The deal of the day's tile counts down to the deal's end.
			Assert.True(Run(() => Packs(store).Any(p => Child(p, "dealOfTheyMark").activeSelf)));
			// Only one tile has the deal mark, and its label is a countdown in hh:mm:ss form, such
			// as 05:12:40.
			Assert.Matches(@"^\d\d:\d\d:\d\d$", Label(Packs(store).Single(p => Child(p, "dealOfTheyMark").activeSelf), "label").text);

			UICamera.Click(Pack(store, "1000").gameObject);
			UICamera.Click(Child(store, "buyButton"));
			// A declined payment shows a notification, keeps the store open and changes neither
			// the top bar nor the server's balance.
			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'Handful of coins' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			Assert.True(store.gameObject.activeSelf);
			Assert.Equal("10000", Label(topBar, "coinsLabel").text);
			Assert.Equal(10000, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
			UICamera.Click(Child(store, "closeButton"));
			// A destroyed Unity object compares equal to null, so this waits until closing the
			// store has destroyed its window.
			Assert.True(Run(() => store == null));
		}

		[Fact]
		public void ABuyTheStoreAnswersPaidAddsThePacksCoins()
		{
			StartServer();
			StartGame();
			var topBar = Find<TopBarView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));
			// From here the billing answers every buy as paid.
			OpenIAB.StandInAnswerPaid(true);

			var store = OpenCoinStore();
			UICamera.Click(Pack(store, "12000").gameObject);
			UICamera.Click(Child(store, "buyButton"));
			// The 12000 pack takes the balance from 10000 to 24400, a rise of 14400, and the store
			// closes by itself after a paid buy.
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "24400"));
			Assert.Equal(24400, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
			Assert.True(Run(() => store == null));
		}

		[Fact]
		public void APaidBuyTheServerMissedIsAppliedWhenTheLobbyConnectsAgain()
		{
			StartServer();
			StartGame();
			WaitForTheLobby();
			OpenIAB.StandInAnswerPaid(true);
			var store = OpenCoinStore();
			UICamera.Click(Pack(store, "12000").gameObject);
			// In maintenance the server cannot take the buy, though the payment has already been
			// answered as paid.
			Server.Maintenance = true;
			UICamera.Click(Child(store, "buyButton"));
			Assert.True(Run(() => NotificationClient.LastNotify != null));
			// The player is told the buy will complete later, the reconnect button appears, and
			// the balance stays at 10000 until then.
			Assert.Equal("Please bear with us. Due to a minor technical issue 'Chest of coins' purchase will be completed soon.", NotificationClient.LastNotify.Message);
			var clientView = Find<ClientView>();
			Assert.True(Run(() => Child(clientView, "reconnectButton").activeSelf));
			Assert.Equal("10000", Label(Find<TopBarView>(), "coinsLabel").text);

			Server.Maintenance = false;
			// Reconnecting once maintenance is over applies the pending buy: 10000 becomes 24400,
			// and a success notification follows.
			UICamera.Click(Child(clientView, "reconnectButton"));
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "24400"));
			Assert.Equal(24400, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
			Assert.True(Run(() => NotificationClient.LastNotify.Message == "Your 'Chest of coins' buy has been completed successfully."));
		}

		[Fact]
		public void TheDailyBonusIsCollectedOnceADay()
		{
			StartServer();
			StartGame();
			var topBar = Find<TopBarView>();
			var bonus = Find<DailyBonusView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000" && Child(bonus, "collectBonusButton").activeSelf));

			Assert.True(UICamera.Click(Child(bonus, "collectBonusButton")));
			// Collecting pays 100 coins, 10000 to 10100, on both the top bar and the server.
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10100"));
			Assert.True(Run(() => Server.Players[SystemInfo.deviceUniqueIdentifier].Coins == 10100));
			Assert.False(Child(bonus, "collectBonusButton").activeSelf);
			// The label then counts down to the next bonus, just under 24 hours, so it starts with
			// 23:5.
			Assert.StartsWith("23:5", Label(bonus, "label").text);

			// Click returns false here because the collect button is hidden; the short wait after
			// it confirms that no coins arrive later.
			Assert.False(UICamera.Click(Child(bonus, "collectBonusButton")));
			Run(() => false, 1);
			Assert.Equal("10100", Label(topBar, "coinsLabel").text);
			Assert.Equal(10100, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
		}

		[Fact]
		public void SettingsSavedWithOkAreReadBackAfterARestart()
		{
			StartServer();
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			var settings = OpenSettings();
			// Defaults: Fractional and Imperial on, and every switch slider at 1.
			Assert.True(Toggle(settings, "Fractional").value);
			Assert.True(Toggle(settings, "Imperial").value);
			Assert.Equal(1f, Slider(settings, "soundsToggle").value);
			Assert.Equal(1f, Slider(settings, "jackpotAnonuncmentsToggle").value);
			Assert.Equal(1f, Slider(settings, "notificationsToggle").value);

			UICamera.Click(Child(settings, "Decimal"));
			UICamera.Click(Child(settings, "Metric"));
			// A switch flips by a press on its bar's off end, or by its thumb dragged there.
			Assert.True(PressBar(Child(settings, "soundsToggle"), 0.1f));
			Assert.True(PressBar(Child(settings, "tooltipsToggle"), 0.1f));
			Assert.True(PressBar(Child(settings, "notificationsToggle"), 0.1f));
			var jackpot = Child(settings, "jackpotAnonuncmentsToggle");
			var thumb = Child(jackpot.transform, "thumb");
			// The thumb is dragged to the background's first world corner, the bar's off end.
			Assert.True(UICamera.Drag(thumb, thumb.transform.position, Child(jackpot.transform, "background").GetComponent<UIWidget>().worldCorners[0]));
			// Fractional and Decimal form a group, so clicking Decimal has already turned
			// Fractional off.
			Assert.False(Toggle(settings, "Fractional").value);
			UICamera.Click(Child(settings, "okButton"));
			Assert.False(settings.gameObject.activeSelf);
			// The sounds switch acts at once: the listener's volume is 0 as soon as OK closes the
			// window.
			Assert.Equal(0f, AudioListener.volume);

			// Resetting the engine loop and starting the game again reads the settings back from
			// storage; each value checked below is the one set before the restart.
			EngineLoop.Reset();
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			settings = OpenSettings();
			Assert.True(Toggle(settings, "Decimal").value);
			Assert.False(Toggle(settings, "Fractional").value);
			Assert.True(Toggle(settings, "Metric").value);
			Assert.Equal(0f, Slider(settings, "soundsToggle").value);
			Assert.Equal(0f, Slider(settings, "jackpotAnonuncmentsToggle").value);
			Assert.Equal(0f, Slider(settings, "tooltipsToggle").value);
			// The device's push plug-in kept the notifications switch.
			Assert.Equal(0f, Slider(settings, "notificationsToggle").value);
		}

		[Fact]
		public void SigningInFromTheSocialLoginOfferShowsTheNameAndPaysTheBonusItShows()
		{
			StartServer();
			StartGame();
			WaitForTheLobby();
			var socialLogin = Child(Find<WindowsManager>(), "facebookLoginView").GetComponent<SocialLoginBonusView>();
			// The welcome window must finish loading before its close button does anything.
			Assert.True(Run(() => Find<WelcomeView>() != null && !Child(Find<WelcomeView>(), "loadingIndicator").activeSelf));
			UICamera.Click(Child(Find<WelcomeView>(), "closeButton"));
			Assert.True(Run(() => socialLogin.gameObject.activeSelf));
			// The offer shows 500 coins for signing in.
			Assert.Equal("500", Label(socialLogin, "coinCountLevel").text);

			// The device's account in the Facebook stand-in's data signs in through the offer's login dialog (the user taps
			// on a later frame than the one the offer appeared in).
			var login = Child(Find<TopBarView>(), "autentificatButton");
			EngineLoop.Step();
			UICamera.Click(Child(socialLogin, "autentificatButton"));
			var welcomeBonus = Child(Find<WindowsManager>(), "welcomeBonusView").GetComponent<WelcomeBonusView>();
			Assert.True(Run(() => welcomeBonus.gameObject.activeSelf));
			// After sign-in the top bar's login button is disabled, so a second login cannot start
			// from there.
			Assert.False(login.GetComponent<EventButton>().IsEnabled);
			// The name on the settings window comes from the signed-in account in the data file.
			Assert.Equal((string)FacebookAccounts()["user"]["name"], Label(OpenSettings(), "nameLabel").text);
			// The window shows the new login's bonuses: what its collect pays.
			var amount = Label(welcomeBonus, "coinCountLevel").text;
			Assert.Equal("Welcome to BelnoRix!\nHere are your Welcome and Login Bonuses", Label(welcomeBonus, "textLabel").text);
			UICamera.Click(Child(welcomeBonus, "collectButton"));
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "11500"));
			// The window showed 1500 before the collect, and collecting takes the balance from
			// 10000 to 11500, exactly that amount.
			Assert.Equal("1500", amount);
			Assert.Equal(11500, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
			// The server records the account's id on the device's player.
			Assert.Equal((string)FacebookAccounts()["user"]["id"], Server.Players[SystemInfo.deviceUniqueIdentifier].SocialId);
		}

		[Fact]
		public void LeadersAreListedFromTheServersScoresOnceSignedInToFacebook()
		{
			var accounts = FacebookAccounts();
			StartServer();
			// Seeds a second player whose social id is the first friend in the data file, at level
			// 4, so the leaders list has someone besides the user.
			Server.Players["friends-phone"] = new GameServer.Player { DeviceId = "friends-phone", CustomerId = "900", SocialId = (string)accounts["friends"][0]["id"], Level = 4, Experience = 600 };
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));

			UICamera.Click(Child(Find<Lobby>(), "LeadersButton"));
			var leaders = Find<SocialFriendsView>();
			// Before sign-in the list shows only the prompt to connect.
			Assert.True(Run(() => Label(leaders, "statusLabel").text == "Connect to Facebook now to compete against your friends"));
			UICamera.Click(Child(leaders, "loginButton"));
			Assert.True(Run(() => Rows(leaders).Count() == 2));
			// Rows are compared as "index|name|level": the friend at level 4 ranks first, the user
			// at level 1 second.
			Assert.Equal(new[] { "1.|" + accounts["friends"][0]["name"] + "|4", "2.|" + accounts["user"]["name"] + "|1" }, Rows(leaders).Select(r => Label(r, "indexLabel").text + "|" + Label(r, "nameLabel").text + "|" + Label(r, "levelLabel").text));
		}

		[Fact]
		public void ANewerVersionFromTheServerShowsTheUpdateWindowThatOpensTheStore()
		{
			// The server announces the app's own version: it is the newest.
			StartServer();
			// With the server's version equal to the app's own, the window reports the app as up
			// to date.
			Server.Data.AppVersion = Application.version;
			StartGame();
			WaitForTheLobby();
			UICamera.Click(Child(OpenSettings(), "checkForUpdatesButton"));
			var updates = Find<CheckForUpdatesView>();
			// The app's version here is 1.0.0.
			Assert.Equal("1.0.0 is currently the newest version available", Label(updates, "upToDateLabel").text);
			Assert.True(Child(updates, "upToDateLabel").activeSelf);
			Assert.False(Child(updates, "updateButton").activeSelf);

			// A newer version, seen on the next start of the app.
			Server.Data.AppVersion = "2.0.0";
			// The new version is seen only after a new launch of the app.
			NewLaunch();
			StartGame();
			WaitForTheLobby();

			UICamera.Click(Child(OpenSettings(), "checkForUpdatesButton"));
			updates = Find<CheckForUpdatesView>();
			Assert.NotNull(updates);
			// The window compares the server's 2.0.0 with the installed 1.0.0 and shows the update
			// button.
			Assert.Equal("2.0.0 version is now available - you have 1.0.0", Label(updates, "updatesAvalibleLabel").text);
			Assert.False(Child(updates, "upToDateLabel").activeSelf);
			UICamera.Click(Child(updates, "updateButton"));
			// The update button opens the app's store page and closes the window.
			Assert.Equal("market://details?id=example.racingapp.game", Application.LastOpenedUrl);
			Assert.False(updates.gameObject.activeSelf);
		}

		[Fact]
		public void TheLobbysWindowsOpenOneAtATimeInPriorityOrder()
		{
			StartServer();
			// A newer server version adds the update window to the end of the queue.
			Server.Data.AppVersion = "2.0.0";
			StartGame();
			WaitForTheLobby();
			var windows = Find<WindowsManager>();
			var socialLogin = Child(windows, "facebookLoginView").GetComponent<SocialLoginBonusView>();
			var welcomeBonus = Child(windows, "welcomeBonusView").GetComponent<WelcomeBonusView>();

			Assert.True(Run(() => Find<WelcomeView>() != null && !Child(Find<WelcomeView>(), "loadingIndicator").activeSelf));
			// Only one pop-up is shown at a time; Shown lists every one on screen, so a single
			// name proves the rest are waiting.
			Assert.Equal(new[] { "WelcomeView" }, Shown());
			UICamera.Click(Child(Find<WelcomeView>(), "closeButton"));
			Assert.True(Run(() => Shown().SequenceEqual(new[] { "SocialLoginBonusView" })));
			UICamera.Click(Child(socialLogin, "playAsGuestButton"));
			Assert.True(Run(() => Shown().SequenceEqual(new[] { "WelcomeBonusView" })));
			// As a guest the welcome bonus is 1000 coins, and the text names only the Welcome
			// Bonus.
			Assert.Equal("1000", Label(welcomeBonus, "coinCountLevel").text);
			Assert.Equal("Welcome to BelnoRix!\nHere is your Welcome Bonus", Label(welcomeBonus, "textLabel").text);
			UICamera.Click(Child(welcomeBonus, "collectButton"));
			// The deal's labels fill in after its window appears, so the wait also needs a
			// non-empty multiplier.
			Assert.True(Run(() => Shown().SequenceEqual(new[] { "DealOfTheDayView" }) && Label(Find<DealOfTheDayView>(), "multiplierLabel").text != ""));
			var deal = Find<DealOfTheDayView>();
			Assert.Equal(new[] { "x2", "11000", "FOR $4.99" }, new[] { "multiplierLabel", "coinsLabel", "priceLabel" }.Select(l => Label(deal, l).text));
			// Collecting the welcome bonus took the balance from 10000 to 11000.
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "11000"));
			UICamera.Click(Child(deal, "closeButton"));
			Assert.True(Run(() => Shown().SequenceEqual(new[] { "CheckForUpdatesView" })));
			UICamera.Click(Child(Find<CheckForUpdatesView>(), "closeButton"));
			// The short wait makes sure no further pop-up appears once the update window is
			// closed.
			Run(() => false, 1);
			Assert.Empty(Shown());

			// After the side banners' wait in the regular races, the first game not yet played is offered: Bingo.
			Assert.True(Run(() => Find<DiscoverGameView>() != null, 60));
			Assert.True(Time.realtimeSinceStartup > 300);
			// The offer window sits under the Bingo banner.
			Assert.Equal("BingoBanner", Find<DiscoverGameView>().transform.parent.name);
			// The user taps Play once the window is up (a frame after it loaded).
			EngineLoop.Step();
			UICamera.Click(Child(Find<DiscoverGameView>(), "playButton"));
			Assert.True(Run(() => Find<BingoCardView>() != null));
			// Playing from the offer opens a Bingo card and closes the offer.
			Assert.Null(Find<DiscoverGameView>());
		}

		[Fact]
		public void TheMoneyBoxShowsTheServersCoinsAndABuyTheStoreRefusesLeavesThem()
		{
			StartServer();
			// Seeds the device's player with 750 coins in the money box, so the box has something
			// to recover.
			Server.Players[SystemInfo.deviceUniqueIdentifier] = new GameServer.Player { DeviceId = SystemInfo.deviceUniqueIdentifier, CustomerId = "1001", Coins = 10000, MoneyBox = 750 };
			StartGame();
			WaitForTheLobby();
			// The lobby's race hint goes once a race is picked; back in the lobby, the money box's hint has its turn.
			UICamera.Click(Child(Find<UpcomingRacesView>().GetComponentInChildren<RaceView2>(), "button"));
			Assert.True(Run(() => Find<RaceBettingView>() != null));
			UICamera.Click(Child(Find<RaceBettingView>(), "cancelButton"));
			// With coins to recover, the money box's hint points at its button until it is clicked.
			HintPopupView hint = null;
			// The hint's text is split across several labels, so they are joined before the
			// search.
			Assert.True(Run(() => (hint = Find<HintPopupView>()) != null && string.Concat(hint.GetComponentsInChildren<UILabel>().Select(l => l.text)).Contains("You can get 750 coins NOW!")));

			UICamera.Click(Child(Find<Lobby>(), "MoneyBoxButton"));
			// Clicking the money box button takes its hint away.
			Assert.True(Run(() => !hint.GetComponentsInChildren<UILabel>().Any(l => l.text.Contains("MoneyBox"))));
			Assert.True(Run(() => Find<MoneyBoxView>() != null && Label(Find<MoneyBoxView>(), "coinsLabel").text == "750"));
			var box = Find<MoneyBoxView>();
			Assert.Equal("OPEN FOR $2.99", Label(box, "priceLabel").text);
			UICamera.Click(Child(box, "buyButton"));
			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'Money box' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			Assert.Equal("10000", Label(Find<TopBarView>(), "coinsLabel").text);
			// The declined buy leaves the server's money box at 750 and the balance at 10000.
			Assert.Equal(750, Server.Players[SystemInfo.deviceUniqueIdentifier].MoneyBox);
			UICamera.Click(Child(box, "closeButton"));
			Assert.True(Run(() => box == null));
		}

		[Fact]
		public void TheDealOfTheDayShowsTheServersDealAndABuyTheStoreRefusesLeavesTheCoins()
		{
			// Marks the welcome window as already seen, so the first pop-up waited for is the
			// social login offer.
			PlayerPrefs.SetInt("isWecomeShown", 1);
			StartServer();
			// With both bonuses at zero, playing as a guest leads straight to the deal window.
			Server.Data.WelcomeBonus = Server.Data.SocialLoginBonus = 0;
			StartGame();
			WaitForTheLobby();
			Assert.True(Run(() => Find<SocialLoginBonusView>() != null));
			UICamera.Click(Child(Find<SocialLoginBonusView>(), "playAsGuestButton"));
			Assert.True(Run(() => Find<DealOfTheDayView>() != null && Label(Find<DealOfTheDayView>(), "priceLabel").text == "FOR $4.99"));

			var deal = Find<DealOfTheDayView>();
			Assert.Equal("11000", Label(deal, "coinsLabel").text);
			// The deal counts down in its own window; the race cards go on counting down their races.
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			Assert.True(Run(() => Label(Child(deal, "timeoutView").transform, "label").text != ""));
			// The shown countdown must match the time left until the deal's end within 3 seconds;
			// for an end 2 hours away, a label of 01:59:58 gives a 2 second gap.
			Assert.InRange((player.DealEnd - Server.Now - TimeSpan.Parse(Label(Child(deal, "timeoutView").transform, "label").text)).TotalSeconds, -3, 3);
			var kempton = Find<UpcomingRacesView>().GetComponentsInChildren<RaceView2>().First(v => Label(v, "racecourseNameLabel").text == "Kempton");
			Assert.True(Run(() => Label(Child(kempton, "timeoutView").transform, "label").text != ""));
			// Kempton's card counts down to the earliest start among its sport 1 races, checked
			// with the same 3 second margin.
			var start = Server.Races.Values.Where(r => r.Course.Name == "Kempton" && r.Sport == 1).Min(r => r.Start);
			Assert.InRange((start - Server.Now - TimeSpan.Parse(Label(Child(kempton, "timeoutView").transform, "label").text)).TotalSeconds, -3, 3);
			UICamera.Click(Child(deal, "buyButton"));
			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'Bag of coins' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			// A declined deal buy keeps the deal window open.
			Assert.True(deal.gameObject.activeSelf);
			Assert.Equal("10000", Label(Find<TopBarView>(), "coinsLabel").text);
			Assert.Equal(10000, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
		}

		[Fact]
		public void AJackpotsWinnersAreAnnouncedEachOnce()
		{
			StartServer();
			StartGame();
			WaitForTheLobby();
			UICamera.Click(Child(Find<TopBarView>(), "autentificatButton"));
			var events = Find<JackpotEventsView>();
			// Both the social sign-in and the connection to the server must be up before the race
			// is finished, or the events could be missed.
			Assert.True(Run(() => events.SocialService.IsLoggedIn && events.Client.State == UnityLibrary.Network.ClientState.Connected));

			// A friend, a friend without the app and an account that is no friend (from the Facebook stand-in's data), then the
			// player, back the winner of a jackpot race: four winners, of whom the first three are announced.
			var race = Server.Races.Values.First(r => r.Data.Jackpot > 0);
			var accounts = FacebookAccounts();
			var winners = new[] { accounts["friends"][0], accounts["invitableFriends"][0], accounts["others"][0] };
			foreach (var id in winners.Select(w => (string)w["id"]))
			{
				Server.Players[id] = new GameServer.Player { DeviceId = id, CustomerId = id, SocialId = id };
				// Each of the three winners gets a server player and a 100 stake on the race's
				// first-placed runner.
				Server.Bets.Add(new GameServer.Bet { Id = id, DeviceId = id, EventId = race.Id, ParticipantId = race.Runners.First(r => r.Place == 1).Id, Stake = 100 });
			}
			// The device's own bet on the same runner makes it the fourth winner; only the other
			// three are expected in the announcements.
			Server.Bets.Add(new GameServer.Bet { Id = "own", DeviceId = SystemInfo.deviceUniqueIdentifier, EventId = race.Id, ParticipantId = race.Runners.First(r => r.Place == 1).Id, Stake = 100 });
			Server.FinishRace(race.Id);
			// Each time the panel slides in, the winner it announces.
			var shown = new List<string>();
			var open = false;
			Run(() =>
			{
				// Records one entry only when the panel turns from hidden to shown, so a panel
				// that stays up for many frames counts once.
				if (Child(events, "movable").activeSelf && !open)
				{
					shown.Add(string.Join("|", events.GetComponentsInChildren<SocialUserView>().Select(v => Label(v, "nameLabel").text)));
				}
				open = Child(events, "movable").activeSelf;
				// The loop watches until the real time passes 85 seconds, with a limit of 120, so
				// every announcement has its turn.
				return Time.realtimeSinceStartup > 85;
			}, 120);
			// Three announcements in the data file's order, each naming one winner, and none
			// repeated.
			Assert.Equal(winners.Select(w => (string)w["name"]), shown);
			// The panel slides back after its time on screen.
			Assert.True(Run(() => !Child(events, "movable").activeSelf));
			Assert.True(Child(events, "jackpotWinnersView").activeSelf);
			// The caption names the course and the race's local start time as HH:mm.
			Assert.Equal(string.Format("at '{0} {1:HH:mm}'", race.Course.Name, race.Start.ToLocalTime()), Label(events, "captionLabel").text);
			Assert.Equal(race.Data.Jackpot.ToString(), Label(events, "jackpotAmountLabel").text);
			// Only the end of the saved string is checked.
			Assert.EndsWith(":3}]", PlayerPrefs.GetString("shownJackpotEvents"));
		}

		[Fact]
		public void FriendsWithAndWithoutTheAppAreListedAndInvited()
		{
			var accounts = FacebookAccounts();
			StartServer();
			// Same seeded friend as in the leaders test: social id of the first friend, level 4.
			Server.Players["friends-phone"] = new GameServer.Player { DeviceId = "friends-phone", CustomerId = "900", SocialId = (string)accounts["friends"][0]["id"], Level = 4 };
			StartGame();
			WaitForTheLobby();

			UICamera.Click(Child(Find<Lobby>(), "FriendsWithAppButton"));
			var friends = Find<SocialFriendsView>();
			UICamera.Click(Child(friends, "loginButton"));
			Assert.True(Run(() => Rows(friends).Count() == 2));
			Assert.Equal(new[] { "1.|" + accounts["friends"][0]["name"] + "|4", "2.|" + accounts["user"]["name"] + "|1" }, Rows(friends).Select(r => Label(r, "indexLabel").text + "|" + Label(r, "nameLabel").text + "|" + Label(r, "levelLabel").text));

			UICamera.Click(Child(Find<Lobby>(), "InviteFriendsButton"));
			// The invite list holds the friends without the app, in the data file's order.
			Assert.True(Run(() => Rows(friends).Select(r => Label(r, "nameLabel").text).SequenceEqual(accounts["invitableFriends"].Select(f => (string)f["name"]))));
			UICamera.Click(Rows(friends).Single().gameObject);
			UICamera.Click(Child(friends, "inviteButton"));
			Assert.True(Run(() => FB.LastAppRequest != null));
			// The request carries the invite's message and title, addressed only to the chosen
			// friend's id.
			Assert.Equal(("Come to play 'BelnoRix'!", "Play 'BelnoRix' with me!", (string)accounts["invitableFriends"][0]["id"]), (FB.LastAppRequest.Message, FB.LastAppRequest.Title, FB.LastAppRequest.To.Single()));
			// An invited friend leaves the list, and here it was the only one.
			Assert.True(Run(() => !Rows(friends).Any()));
		}

		[Fact]
		public void TheSupportButtonOpensAMailToTheServersSupportAddress()
		{
			StartServer();
			Server.Data.SupportMail = "help@belnorix.example";
			StartGame();
			WaitForTheLobby();
			// The settings' support panel, opened after the login, shows the player's id.
			UICamera.Click(Child(OpenSettings(), "aboutUsButton"));
			// The player id appears only after the login has finished, hence the wait.
			Assert.True(Run(() => Label(Find<AboutUsVew>(), "playetIdLabel").text == "UserID: 1001"));
			UICamera.Click(Child(Find<AboutUsVew>(), "supportButton"));
			// The mail link holds the subject with the player's id, the app version and the
			// platform, all escaped for a URL.
			Assert.Equal("mailto:help@belnorix.example?subject='BelnoRix'%20Support%20(%20UserID%3A%201001%2C%20Version%3A%201.0.0%2C%20Platform%3A%20Android%20)", Application.LastOpenedUrl);
		}

		// The Facebook stand-in's data file (README): the device's account ("user"), its friends with the app ("friends") and without
		// ("invitableFriends"), and others looked up by id.
		private static JObject FacebookAccounts()
		{
			// Read again at each call from the data file next to the test binaries.
			return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "users.json")));
		}

		// The lobby's pop-up windows on screen.
		private static IEnumerable<string> Shown()
		{
			// Checks only these five window types, and lists them in this fixed order.
			return new Component[] { Find<WelcomeView>(), Find<SocialLoginBonusView>(), Find<WelcomeBonusView>(), Find<DealOfTheDayView>(), Find<CheckForUpdatesView>() }
				.Where(w => w != null).Select(w => w.GetType().Name).ToList();
		}

		// Logged in, with the server's races and constants loaded.
		private static void WaitForTheLobby()
		{
			// The coin balance shows that the player is logged in, and the upcoming races view
			// being initialized shows that the races are loaded.
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000" && Find<UpcomingRacesView>() != null && Find<UpcomingRacesView>().IsInitialized));
		}

		// The rows of a friends or leaders list, top first.
		private static IEnumerable<FriendView> Rows(SocialFriendsView view)
		{
			// Hidden rows are skipped, and the index label orders the rest.
			return Child(view, "grid").GetComponentsInChildren<FriendView>().Where(r => r.gameObject.activeSelf).OrderBy(r => Label(r, "indexLabel").text);
		}

		private static GameSettingsView OpenSettings()
		{
			// The view is looked up before the settings button is pressed, and the same reference
			// is returned.
			var settings = Find<GameSettingsView>();
			UICamera.Click(Child(Find<Lobby>(), "SettingsButton"));
			return settings;
		}

		private static UIToggle Toggle(Component root, string name)
		{
			return Child(root, name).GetComponent<UIToggle>();
		}

		private static UISlider Slider(Component root, string name)
		{
			return Child(root, name).GetComponent<UISlider>();
		}

		private static CoinStoreView OpenCoinStore()
		{
			UICamera.Click(Child(Find<Lobby>(), "CoinStoreButton"));
			// Waits until all four packs show their coin amounts, because empty tiles are filtered
			// out.
			Assert.True(Run(() => Find<CoinStoreView>() != null && Packs(Find<CoinStoreView>()).Count() == 4));
			return Find<CoinStoreView>();
		}

		// The store's pack tiles, largest first as laid out.
		private static IEnumerable<CoinPackView> Packs(CoinStoreView store)
		{
			// A tile counts only once it is active and its coin label has been filled in.
			return Child(store, "grid").GetComponentsInChildren<CoinPackView>().Where(p => p.gameObject.activeSelf && Label(p, "coinsLabel").text != "");
		}

		private static CoinPackView Pack(CoinStoreView store, string coins)
		{
			// Single throws unless exactly one tile shows this coin amount.
			return Packs(store).Single(p => Label(p, "coinsLabel").text == coins);
		}
	}
}
