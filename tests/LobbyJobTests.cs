using System;
using System.IO;
using System.Linq;
using BelnoRix.Gui;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityLibrary.Helpers;
using Xunit;

namespace BelnoRix.Tests
{
	// The lobby's jobs from the host's start: choose a game, read a race's info, open a race, bet, collect.
	public class LobbyJobTests : ServerGameTest
	{
		[Fact]
		public void ChoosingTheRegularGameShowsItsRaceCards()
		{
			StartLobby();
			// The first cards count down at once and show their racecourses' icons, fetched from the server.
			Assert.NotNull(StartsIn("Romford"));
			Assert.NotNull(StartsIn("Kempton"));
			Assert.NotNull(Icon(Card("Romford")));
			Assert.NotNull(Icon(Card("Kempton")));
			Assert.Contains("rest/icons/racecourses/common/" + FirstRace("Romford").Course.Country + ".png", Icons());
			Assert.Contains("rest/icons/racecourses/common/" + FirstRace("Kempton").Course.Country + ".png", Icons());
			UICamera.Click(Child(Find<Lobby>(), "RegularGameButton"));

			Assert.True(Run(() => StartsIn("Romford") != null && StartsIn("Kempton") != null));
			Assert.InRange((FirstRace("Romford").Start - Server.Now - StartsIn("Romford").Value).TotalSeconds, -3, 3);
			Assert.Equal("Swift Sally", Label(Card("Romford"), "favouriteNameLabel").text);
			Assert.Equal("BET", Text(Card("Romford"), "canBetView", "label"));
			// The race of the day comes first and pays double.
			Assert.InRange((FirstRace("Kempton").Start - Server.Now - StartsIn("Kempton").Value).TotalSeconds, -3, 3);
			Assert.Equal("2xBET", Text(Card("Kempton"), "canBetView", "label"));
			// A jackpot race's card counts up to the race's jackpot.
			var jackpot = Server.Races.Values.First(r => r.Course.Name == "Ascot").Data.Jackpot.ToString();
			Assert.True(Run(() => Card("Ascot") != null && Label(Card("Ascot"), "jackpotAmountLabel").text != ""));
			Assert.NotEqual(jackpot, Label(Card("Ascot"), "jackpotAmountLabel").text);
			Assert.True(Run(() => Label(Card("Ascot"), "jackpotAmountLabel").text == jackpot, 40));
		}

		[Fact]
		public void TheRaceCardsShowAfterLeavingTheRegularGameRightAway()
		{
			StartServer();
			StartGame();
			// Bingo chosen as soon as the regular game's list appears, before its cards are built, then the regular game again.
			Assert.True(Run(() => Find<UpcomingRacesView>() != null));
			UICamera.Click(GameObject.Find("BingoGameButton"));
			Assert.True(Run(() => Find<UpcomingRacesView>() == null));
			UICamera.Click(GameObject.Find("RegularGameButton"));
			Assert.True(Run(() => Card("Kempton") != null, 20));
		}

		[Fact]
		public void TheInfoButtonsShowTheRaceAndTheRunnerTexts()
		{
			StartLobby();

			UICamera.Click(Child(Card("Kempton"), "infoButton"));
			Assert.True(Run(() => InfoText().StartsWith("Kempton ")));
			Assert.EndsWith("a flat race of 7 runners over 1609m. Favourite Silver Arrow at 5/2.", InfoText());

			OpenRace("Kempton");
			UICamera.Click(Child(Row("Morning Glory"), "infoButton"));
			Assert.True(Run(() => InfoText() == "No. 2 Morning Glory ridden by R. Doyle, priced at 3/1."));
		}

		[Fact]
		public void OpeningARaceShowsItsCompetitorsWithTheirOdds()
		{
			StartLobby();
			OpenRace("Kempton");

			var view = Find<RaceBettingView>();
			Assert.Equal("1 mi", Label(view, "distanceLadel").text);
			Assert.Equal("weather_sunny", view.transform.Find("weatherView/sprite").GetComponent<UISprite>().spriteName);
			Assert.Equal("ground_good", view.transform.Find("groundView/sprite").GetComponent<UISprite>().spriteName);
			Assert.Equal(7, Rows().Length);
			var row = Row("Morning Glory");
			Assert.Equal("2", Label(row, "numberLabel").text);
			Assert.Equal("R. Doyle", Label(row, "jockeyNameLabel").text);
			// Place odds: a fifth of the win odds (3/1) from five runners on.
			Assert.Equal("3/5", Label(row, "oddsLabel").text);

			// Back in the lobby, the race's card shows the weather and ground its details brought.
			UICamera.Click(Child(view, "cancelButton"));
			Assert.True(Run(() => Card("Kempton") != null && Child(Card("Kempton"), "weatherView").GetComponentInChildren<UISprite>().spriteName == "weather_sunny"));
			Assert.Equal("ground_good", Child(Card("Kempton"), "groundView").GetComponentInChildren<UISprite>().spriteName);

			// Romford's greyhounds in the rows that showed Kempton's horses: no horse or jockey stays on.
			OpenRace("Romford");
			Assert.Equal(6, Rows().Length);
			Assert.DoesNotContain(Rows().SelectMany(r => r.GetComponentsInChildren<UILabel>()), l => l.name == "horseNameLabel" || l.name == "jockeyNameLabel");
		}

		[Fact]
		public void OddsShowInTheFormatOfTheGameSettings()
		{
			PlayerPrefsManager.SetInt("oddsType", (int)GameSettings.OddsType.Decimal);
			StartLobby();
			OpenRace("Romford");

			Assert.Equal(6, Rows().Length);
			Assert.Equal("1.50", Label(Row("Droopys Ace"), "oddsLabel").text);
		}

		[Fact]
		public void PlacingABetOnTwoCompetitorsTakesTheStake()
		{
			StartLobby();
			OpenRace("Kempton");

			UICamera.Click(Child(Row("Silver Arrow"), "button"));
			UICamera.Click(Child(Row("Morning Glory"), "button"));
			var slip = Find<BettingSlipView>();
			UICamera.Click(Child(slip, "IncStakeButton"));
			Assert.Equal("20", Text(slip, "stakeSizeView", "sumLabel"));
			Assert.Equal("40", Text(slip, "totalStakeView", "sumLabel"));
			UICamera.Click(Child(slip, "placeBetButton"));

			Assert.Equal("9960", Coins());
			Assert.True(Run(() => Server.Bets.Count == 2));
			Assert.True(Run(() => Child(slip, "beforeTheRaceView").activeSelf && Text(slip, "beforeTheRaceView", "totalStake") == "40"));
			Assert.Equal(new[] { "Silver Arrow", "Morning Glory" }, Server.Bets.Select(b => Server.Races[b.EventId].Runners.First(r => r.Id == b.ParticipantId).Data.Name));
			Assert.Equal(9960, Player().Coins);
			// The bet, which reaches no new level, goes to analytics.
			Assert.True(Run(() => AppsFlyer.LastEvent == "bet_placed"));

			// Five seconds after a bet on a race waiting to start, the slip offers a game to discover; its close button closes it.
			var shown = Time.time;
			Assert.True(Run(() => Find<DiscoverGameView>() != null));
			Assert.InRange(Time.time - shown, 3f, 5.5f);
			Assert.Equal("beforeTheRaceView", Find<DiscoverGameView>().transform.parent.parent.name);
			EngineLoop.Step();
			UICamera.Click(Child(Find<DiscoverGameView>(), "closeButton"));
			Assert.Null(Find<DiscoverGameView>());
			Assert.True(Child(slip, "beforeTheRaceView").activeSelf);
		}

		[Fact]
		public void AStakeAboveThePlayersCoinsOpensTheCoinStore()
		{
			StartLobby();
			Player().Coins = 15;
			OpenRace("Kempton");
			Assert.True(Run(() => Coins() == "15"));

			UICamera.Click(Child(Row("Silver Arrow"), "button"));
			UICamera.Click(Child(Row("Morning Glory"), "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));

			Assert.True(Run(() => Find<CoinStoreView>() != null));
			Assert.True(Child(Find<CoinStoreView>(), "lackOfCoinsTitle").activeSelf);
			Assert.Equal("15", Coins());
			Assert.Empty(Server.Bets);
		}

		[Fact]
		public void ABetThatReachesALevelOpensTheLevelUpWindow()
		{
			StartLobby();
			var levelUp = LevelUp();
			Assert.Equal("2", Label(levelUp, "NumLevel").text);
			Assert.Equal("500", Label(levelUp, "LevelBonus").text);
			Assert.Equal("2 LVL", Label(Find<TopBarView>(), "levelLabel").text);
			// The stake is taken; the level bonus flies in when the window closes.
			Assert.Equal("9900", Coins());
			UICamera.Click(Child(levelUp, "closeButton"));
			Assert.True(Run(() => Coins() == "10400"));
			Assert.Equal(10400, Player().Coins);
		}

		[Fact]
		public void ALevelUpIsSharedToFacebookWithItsPicture()
		{
			// An account that allowed the game to post earlier (a share asks for that): the Facebook stand-in's data file says so.
			var account = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Facebook", "users.json")));
			account["granted"] = new JArray("publish_actions");
			File.WriteAllText(Path.Combine(DataPath, "users.json"), account.ToString());
			Environment.SetEnvironmentVariable("FACEBOOK_USERS_PATH", Path.Combine(DataPath, "users.json"));
			StartLobby();
			// Signed in from the top bar.
			var login = Child(Find<TopBarView>(), "autentificatButton").GetComponent<UnityLibrary.Helpers.NGUI.EventButton>();
			UICamera.Click(login.gameObject);
			Assert.True(Run(() => !login.IsEnabled && Server.Players[SystemInfo.deviceUniqueIdentifier].SocialId != null
				&& Find<Lobby>().BelnoRixClient.State == UnityLibrary.Network.ClientState.Connected && Card("Kempton") != null));
			var levelUp = LevelUp();
			var asked = false;
			Application.logMessageReceived += (message, stack, type) => asked |= message.StartsWith("FacebookExtService started logining with publish permissions");

			// Allowed to post, the window offers its share button and shares without asking for the permission.
			var shareButton = Child(levelUp, "shareButton").GetComponent<UnityLibrary.Helpers.NGUI.EventButton>();
			Assert.True(shareButton.IsEnabled);
			Assert.True(UICamera.Click(shareButton.gameObject));
			var share = Facebook.Unity.FB.LastFeedShare;
			Assert.True(Run(() => (share = Facebook.Unity.FB.LastFeedShare) != null));
			Assert.False(asked);
			// The level-up picture, uploaded, is posted from the constants' share picture site: the game puts the site in place of
			// what comes before the first '/' once "https://" is taken off; the stand-in's photo is on the server stand-in, over http.
			Assert.Equal(("LEVEL UP on 'BelnoRix'", "I just had a LEVEL UP 2 on the BelnoRix App!"), (share.LinkCaption, share.LinkDescription));
			Assert.Equal("http://fbcdn.racingapp.example//127.0.0.1:" + Port + "/rest/facebook/photo-1.png", share.Picture.ToString());
		}

		[Fact]
		public void ABetTheServerRefusesShowsThePlaceBetResult()
		{
			StartLobby();
			OpenRace("Kempton");
			Server.StartRace(FirstRace("Kempton").Id);
			BetFails();
		}

		[Fact]
		public void ABetWhoseRequestFailsShowsThePlaceBetResult()
		{
			StartLobby();
			OpenRace("Kempton");
			Server.Maintenance = true;
			BetFails();
		}

		// A bet on Silver Arrow from the slip shows the failed place-bet result, and the server holds no bet.
		private void BetFails()
		{
			UICamera.Click(Child(Row("Silver Arrow"), "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));

			var result = Find<RaceBettingView>().GetComponentInChildren<PlaceBetResultView>(true);
			Assert.True(Run(() => result.gameObject.activeSelf));
			Assert.Equal("FAILED TO PLACE BET", Label(result, "messageLabel").text);
			Assert.Empty(Server.Bets);
		}

		[Fact]
		public void CollectingAWonBetAddsTheWinnings()
		{
			StartLobby();
			var race = FirstRace("Kempton");
			var placed = race.Runners.OrderBy(r => r.Place).Take(2).ToList();
			OpenRace("Kempton");
			foreach (var runner in placed)
			{
				UICamera.Click(Child(Row(runner.Data.Name), "button"));
			}
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));
			Assert.True(Run(() => Server.Bets.Count == 2));

			Server.FinishRace(race.Id);
			// The results window first offers to watch the race or to see the results.
			// The slip's results window (the tutorial's step holds a window of its own).
			RaceResultsView results = null;
			Assert.True(Run(() => (results = Find<BettingSlipView>().GetComponentInChildren<RaceResultsView>()) != null && !Child(results, "view").activeSelf, 60));
			UICamera.Click(Child(results, "resultsButton"));
			Assert.True(Run(() => Label(results, "nameLabel").text != ""));
			var names = results.GetComponentsInChildren<UILabel>().Where(l => l.name == "nameLabel").Select(l => l.text);
			Assert.Equal(placed.Select(r => r.Data.Name + "(" + r.Number + ")"), names);
			// Northern Dancer Jr and Morning Glory place: place odds 6/5 and 3/5 on 10 coins each and the stakes back
			// (22 + 16), doubled on the race of the day.
			Assert.Equal(new[] { "Northern Dancer Jr", "Morning Glory" }, placed.Select(r => r.Data.Name));
			Assert.Equal("[s]-38-[/s] [FFDB17]76[-]", Label(results, "totalLabelWin").text);

			UICamera.Click(Child(results, "collectButton"));
			Assert.True(Run(() => Coins() == "10056"));
			Assert.Equal(10056, Player().Coins);
			Assert.All(Server.Bets, b => Assert.Equal(GameServer.BetStatus.Closed, b.Status));
		}

		[Fact]
		public void AWinIsSharedToFacebookWithItsPictureOnceTheGameMayPost()
		{
			StartLobby();
			var signIn = Child(Find<TopBarView>(), "autentificatButton");
			UICamera.Click(signIn);
			// Signed in, the game logs in again as the Facebook account.
			Assert.True(Run(() => Player().SocialId == "fb-ann" && Find<Lobby>().BelnoRixClient.State == UnityLibrary.Network.ClientState.Connected));
			var race = FirstRace("Kempton");
			OpenRace("Kempton");
			UICamera.Click(Child(Row(race.Runners.First(r => r.Place == 1).Data.Name), "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));
			Assert.True(Run(() => Server.Bets.Count == 1));
			Server.FinishRace(race.Id);
			RaceResultsView results = null;
			Assert.True(Run(() => (results = Find<BettingSlipView>().GetComponentInChildren<RaceResultsView>()) != null && !Child(results, "view").activeSelf, 60));
			UICamera.Click(Child(results, "resultsButton"));

			// The player signed in to read only: the share asks for the permission to post, then posts the window's picture.
			var share = Child(results, "shareButton").GetComponent<UnityLibrary.Helpers.NGUI.EventButton>();
			Assert.True(UICamera.Click(share.gameObject));
			var post = Facebook.Unity.FB.LastFeedShare;
			Assert.True(Run(() => (post = Facebook.Unity.FB.LastFeedShare) != null));
			// The one bet, on the winner, won: a big win of the stake back and 6/5, doubled on the race of the day.
			Assert.Equal(("BIG WIN on 'BelnoRix'", "I just had a BIG WIN of 44 coins on the 'BelnoRix' App!"), (post.LinkCaption, post.LinkDescription));
			Assert.Equal("http://fbcdn.racingapp.example//127.0.0.1:" + Port + "/rest/facebook/photo-1.png", post.Picture.ToString());
			Assert.True(Run(() => !share.IsEnabled));
		}

		[Fact]
		public void CollectAllInTheLobbyClosesEveryWonBet()
		{
			StartLobby();
			var race = FirstRace("Kempton");
			OpenRace("Kempton");
			UICamera.Click(Child(Row(race.Runners.First(r => r.Place == 1).Data.Name), "button"));
			UICamera.Click(Child(Find<BettingSlipView>(), "placeBetButton"));
			Assert.True(Run(() => Server.Bets.Count == 1));
			UICamera.Click(Child(Find<RaceBettingView>(), "cancelButton"));

			Server.FinishRace(race.Id);
			var collectAll = Child(Find<UpcomingRacesView>(), "collectAllCoinsObj");
			Assert.True(Run(() => collectAll.activeSelf, 60));
			UICamera.Click(collectAll);

			Assert.True(Run(() => Server.Bets.Single().Status == GameServer.BetStatus.Closed));
			// Northern Dancer Jr wins: place odds 6/5 on 10 coins and the stake back, doubled on the race of the day.
			Assert.True(Run(() => Coins() == "10034"));
			Assert.Equal(10034, Player().Coins);
			Assert.False(collectAll.activeSelf);
		}

		private void StartLobby()
		{
			StartServer();
			StartGame();
			Assert.True(Run(() => Card("Kempton") != null && Card("Romford") != null, 20));
		}

		// Two runners bet at three times the least stake: level 2's experience, its window open.
		private LevelUpView LevelUp()
		{
			OpenRace("Kempton");
			UICamera.Click(Child(Row("Silver Arrow"), "button"));
			UICamera.Click(Child(Row("Morning Glory"), "button"));
			var slip = Find<BettingSlipView>();
			UICamera.Click(Child(slip, "IncStakeButton"));
			UICamera.Click(Child(slip, "IncStakeButton"));
			UICamera.Click(Child(slip, "placeBetButton"));
			var levelUp = Find<Lobby>().GetComponentInChildren<LevelUpView>(true);
			Assert.True(Run(() => levelUp.gameObject.activeSelf));
			return levelUp;
		}

		private void OpenRace(string course)
		{
			UICamera.Click(Child(Card(course), "button"));
			Assert.True(Run(() => Find<RaceBettingView>() != null && RaceName().StartsWith(course)
				&& Rows().Any() && Rows().All(r => r.GetComponentsInChildren<UILabel>().Any(l => l.name.EndsWith("NameLabel") && l.text != ""))));
		}

		[Fact]
		public void ARaceWithoutOddsIsNeitherListedNorOpened()
		{
			StartServer();
			foreach (var race in Server.Races.Values.Where(r => r.Course.Name == "Romford"))
			{
				race.Data.NoOdds = true;
			}
			StartGame();
			Assert.True(Run(() => Card("Kempton") != null, 20));
			Assert.Null(Card("Romford"));
			var refused = false;
			Application.logMessageReceived += (message, stack, type) => refused |= message.StartsWith("Lobby failed to open deep link");

			P31Temp.Tbay.Common.NotificationClient.SetDeepLinkPayload("{\"eventItemID\":\"" + FirstRace("Romford").Id + "\",\"eventType\":\"2\",\"eventProviderID\":\"1\",\"betType\":\"1\"}");
			Assert.True(Run(() => refused, 20));
			Assert.Null(Find<RaceBettingView>());
		}

		// The race screen's title: the racecourse and the start time.
		private static string RaceName()
		{
			return Find<RaceBettingView>().transform.Find("nameLabel").GetComponent<UILabel>().text;
		}

		private GameServer.Race FirstRace(string course)
		{
			return Server.Races.Values.Where(r => r.Course.Name == course && r.Sport == (course == "Romford" ? 2 : 1)).OrderBy(r => r.Start).First();
		}

		// The racecourse icon a card shows.
		private static Texture Icon(RaceView2 card)
		{
			return Child(card, "racecourseIcon").GetComponent<UITexture>().mainTexture;
		}

		// The pictures the server has served.
		private string[] Icons()
		{
			lock (Server.Sync)
			{
				return Server.PictureDownloads.ToArray();
			}
		}

		private GameServer.Player Player()
		{
			return Server.Players[SystemInfo.deviceUniqueIdentifier];
		}

		private static string Coins()
		{
			return Label(Find<TopBarView>(), "coinsLabel").text;
		}

		// The first (soonest) race card of the racecourse in the lobby's list.
		private static RaceView2 Card(string course)
		{
			var races = Find<UpcomingRacesView>();
			return races == null ? null : races.GetComponentsInChildren<RaceView2>().FirstOrDefault(v => Label(v, "racecourseNameLabel").text == course);
		}

		// The time to the start that the racecourse's first card counts down.
		private static TimeSpan? StartsIn(string course)
		{
			var card = Card(course);
			return card == null || Text(card, "timeoutView", "label") == "" ? (TimeSpan?)null : TimeSpan.Parse(Text(card, "timeoutView", "label"));
		}

		private static CompetitorViewCommon[] Rows()
		{
			return Find<RaceBettingView>().GetComponentsInChildren<CompetitorViewCommon>();
		}

		// The text of a label inside one of the view's parts.
		private static string Text(Component view, string part, string label)
		{
			return Label(Child(view, part).transform, label).text;
		}

		// The competitor row showing that horse's or greyhound's name.
		private static CompetitorViewCommon Row(string name)
		{
			return Rows().FirstOrDefault(r => r.GetComponentsInChildren<UILabel>().Any(l => l.name.EndsWith("NameLabel") && l.text == name));
		}

		private static string InfoText()
		{
			var info = InfoPopupView.Instance;
			return info.gameObject.activeSelf ? info.GetComponentsInChildren<UILabel>().Select(l => l.text).FirstOrDefault(t => t != "") ?? "" : "";
		}
	}
}
