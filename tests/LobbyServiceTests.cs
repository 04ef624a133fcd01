using System.Collections.Generic;
using System.Linq;
using BelnoRix.Gui;
using Facebook.Unity;
using OnePF;
using P31Temp.Tbay.Common;
using UnityEngine;
using Xunit;

namespace BelnoRix.Tests
{
	// The lobby's services from the host's start: coin store, bonuses, leaders, settings, updates.
	public class LobbyServiceTests : ServerGameTest
	{
		public LobbyServiceTests()
		{
			NotificationClient.ClearAllNotifications();
		}

		public override void Dispose()
		{
			OpenIAB.StandInAnswerPaid(false);
			FB.StandInUser = null;
			FB.StandInFriends.Clear();
			FB.LogOut();
			base.Dispose();
		}

		[Fact]
		public void ABuyTheStoreRefusesShowsTheStoresErrorAndLeavesTheCoins()
		{
			StartServer();
			StartGame();
			var topBar = Find<TopBarView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));

			var store = OpenCoinStore();
			Assert.Equal(new[] { "30000", "12000", "5500", "1000" }, Packs(store).Select(p => Label(p, "coinsLabel").text));
			Assert.Equal("$0.99", Label(Pack(store, "1000"), "priceLabel").text);

			UICamera.Click(Pack(store, "1000").gameObject);
			UICamera.Click(Child(store, "buyButton"));
			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'Handful of coins' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			Assert.True(store.gameObject.activeSelf);
			Assert.Equal("10000", Label(topBar, "coinsLabel").text);
			Assert.Equal(10000, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
		}

		[Fact]
		public void ABuyTheStoreAnswersPaidAddsThePacksCoins()
		{
			StartServer();
			StartGame();
			var topBar = Find<TopBarView>();
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10000"));
			OpenIAB.StandInAnswerPaid(true);

			var store = OpenCoinStore();
			UICamera.Click(Pack(store, "12000").gameObject);
			UICamera.Click(Child(store, "buyButton"));
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "24400"));
			Assert.Equal(24400, Server.Players[SystemInfo.deviceUniqueIdentifier].Coins);
			Assert.True(Run(() => store == null));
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
			Assert.True(Run(() => Label(topBar, "coinsLabel").text == "10100"));
			Assert.True(Run(() => Server.Players[SystemInfo.deviceUniqueIdentifier].Coins == 10100));
			Assert.False(Child(bonus, "collectBonusButton").activeSelf);
			Assert.StartsWith("23:59:", Label(bonus, "label").text);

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
			Assert.True(Toggle(settings, "Fractional").value);
			Assert.True(Toggle(settings, "Imperial").value);
			Assert.Equal(1f, Slider(settings, "soundsToggle").value);
			Assert.Equal(1f, Slider(settings, "jackpotAnonuncmentsToggle").value);

			UICamera.Click(Child(settings, "Decimal"));
			UICamera.Click(Child(settings, "Metric"));
			Slider(settings, "soundsToggle").value = 0f;
			Slider(settings, "jackpotAnonuncmentsToggle").value = 0f;
			Slider(settings, "tooltipsToggle").value = 0f;
			Assert.False(Toggle(settings, "Fractional").value);
			UICamera.Click(Child(settings, "okButton"));
			Assert.False(settings.gameObject.activeSelf);
			Assert.Equal(0f, AudioListener.volume);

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
		}

		[Fact]
		public void LeadersAreListedFromTheServersScoresOnceSignedInToFacebook()
		{
			FB.StandInUser = new FB.User("fb-ann", "Ann Smith");
			FB.StandInFriends.Add(new FB.User("fb-bob", "Bob Jones"));
			StartServer();
			Server.Players["bobs-phone"] = new GameServer.Player { DeviceId = "bobs-phone", CustomerId = "900", SocialId = "fb-bob", Level = 4, Experience = 600 };
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));

			UICamera.Click(Child(Find<Lobby>(), "LeadersButton"));
			var leaders = Find<SocialFriendsView>();
			Assert.True(Run(() => Label(leaders, "statusLabel").text == "Connect to Facebook now to compete against your friends"));
			UICamera.Click(Child(leaders, "loginButton"));
			Assert.True(Run(() => Rows(leaders).Count() == 2));
			Assert.Equal(new[] { "1.|Bob Jones|4", "2.|Ann Smith|1" }, Rows(leaders).Select(r => Label(r, "indexLabel").text + "|" + Label(r, "nameLabel").text + "|" + Label(r, "levelLabel").text));
		}

		// The rows of a friends or leaders list, top first.
		private static IEnumerable<FriendView> Rows(SocialFriendsView view)
		{
			return Child(view, "grid").GetComponentsInChildren<FriendView>().Where(r => r.gameObject.activeSelf).OrderBy(r => Label(r, "indexLabel").text);
		}

		private static GameSettingsView OpenSettings()
		{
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
			Assert.True(Run(() => Find<CoinStoreView>() != null && Packs(Find<CoinStoreView>()).Count() == 4));
			return Find<CoinStoreView>();
		}

		// The store's pack tiles, largest first as laid out.
		private static IEnumerable<CoinPackView> Packs(CoinStoreView store)
		{
			return Child(store, "grid").GetComponentsInChildren<CoinPackView>().Where(p => p.gameObject.activeSelf && Label(p, "coinsLabel").text != "");
		}

		private static CoinPackView Pack(CoinStoreView store, string coins)
		{
			return Packs(store).Single(p => Label(p, "coinsLabel").text == coins);
		}
	}
}
