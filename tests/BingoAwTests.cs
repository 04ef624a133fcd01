/*
 * Drives the client through its Bingo and Around the World screens, pressing buttons with
 * UICamera.Click and polling through Run until the expected labels, child objects or server
 * records show up. Each test starts the server and the game through OpenBingo or
 * OpenAroundTheWorld, which wait for the 10000-coin top bar before pressing that game's button.
 * The helpers chain: PlaceBet opens a race through OpenRace and bets through Bet, Back leaves the
 * betting view, and Collect reopens a finished race to press the slip's collect button. The tests
 * read the server's Players, Races and Bets directly to pick winning or losing runners and to
 * check outcomes, and find the player by SystemInfo.deviceUniqueIdentifier.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelnoRix.Gui;
using P31Temp.Tbay.Common;
using UnityEngine;
using Xunit;

namespace BelnoRix.Tests
{
	// The lobby's two other games from the host's start: Bingo (cards of nine races) and Around the World (stages of races).
	public class BingoAwTests : ServerGameTest
	{
		/// <summary>
		/// Matches the first card's nine race views, in order, to the course names of the server's
		/// first card for this device, and expects each race to be open for bets.
		/// </summary>
		[Fact]
		public void ABingoCardShowsItsNineRacesAndTheGridItsThumbnails()
		{
			var card = OpenBingo();

			var races = Server.Players[SystemInfo.deviceUniqueIdentifier].Cards[0].Select(id => Server.Races[id]).ToList();
			Assert.Equal(races.Select(r => r.Course.Name), RaceViews(card).Select(v => Label(v, "racecourseNameLabel").text));
			Assert.All(RaceViews(card), v => Assert.True(Child(v, "canBetView").activeSelf));
			var grid = Find<BingoCardGridView>();
			var thumbnails = Child(grid, "grid").GetComponentsInChildren<BingoCardThumbnailView>();
			// Three thumbnails, one per card, because OpenBingo sets BingoCards to 3 unless told
			// otherwise.
			Assert.Equal(3, thumbnails.Length);
			// Each thumbnail marks its nine races open for bets; the card's status bar asks for the bets.
			Assert.All(thumbnails, t => Assert.Equal(Enumerable.Repeat("CanBet", 9), t.GetComponentsInChildren<Transform>().Select(x => x.name).Where(n => System.Enum.IsDefined(typeof(RaceViewState), n))));
			Assert.Equal("PLACE YOUR BET", Label(card, "cardStatusLabel").text);
			Assert.True(Run(() => Find<WelcomeToBingoView>() != null && Label(Find<WelcomeToBingoView>(), "descriptionLabel").text != ""));
			// Carriage returns are stripped, so the expected text holds whether the label breaks
			// its lines with \r\n or \n.
			Assert.Equal("Play Racing BINGO\nwin x2!", Label(Find<WelcomeToBingoView>(), "descriptionLabel").text.Replace("\r", ""));

			// Closed, the welcome shows no more, not even after a restart.
			UICamera.Click(Child(Find<WelcomeToBingoView>(), "closeButton"));
			Assert.True(Run(() => Find<WelcomeToBingoView>() == null));
			NewLaunch();
			StartGame();
			UICamera.Click(GameObject.Find("BingoGameButton"));
			// A card with all its course names filled marks the game as open again, the point at
			// which the welcome appeared the first time.
			Assert.True(Run(() => Find<BingoCardView>() != null && RaceViews(Find<BingoCardView>()).All(v => Label(v, "racecourseNameLabel").text != "")));
			// A condition that never holds gives Run nothing to stop on, which leaves the welcome
			// time to appear if it still would.
			Run(() => false, 2);
			Assert.Null(Find<WelcomeToBingoView>());
		}

		/// <summary>
		/// A bet on the third race (index 2) of the first card, on its first runner, must reach the
		/// server as a Bingo bet on that race and runner, and its stake must come off the 10000
		/// starting coins.
		/// </summary>
		[Fact]
		public void ClickingABingoRaceOpensItAndPlacesTheBingoBet()
		{
			var card = OpenBingo();
			var race = Server.Races[Server.Players[SystemInfo.deviceUniqueIdentifier].Cards[0][2]];

			PlaceBet(RaceViews(card)[2], race.Runners[0].Number);

			Assert.True(Run(() => Server.Bets.Any()));
			Back();
			var bet = Server.Bets.Single();
			Assert.Equal((GameServer.BetType.Bingo, race.Id, race.Runners[0].Id), (bet.Type, bet.EventId, bet.ParticipantId));
			Assert.True(Run(() => Child(RaceViews(card)[2], "estimatedWinView").activeSelf));
			// For example, a stake of 100 must leave the top bar at 9900.
			Assert.Equal((10000 - bet.Stake).ToString(), Label(Find<TopBarView>(), "coinsLabel").text);
		}

		/// <summary>
		/// Bets the winner (Place 1) of each of the first card's nine races and then finishes them.
		/// It checks the win window and its sharing, and that collecting pays exactly the shown
		/// amount and closes every bet.
		/// </summary>
		[Fact]
		public void AWinningBingoCardShowsItsWinAndCollectingItPays()
		{
			var card = OpenBingo();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			for (var i = 0; i < 9; i++)
			{
				var race = Server.Races[player.Cards[0][i]];
				PlaceBet(RaceViews(card)[i], race.Runners.First(r => r.Place == 1).Number);
				// Each bet is awaited on the server before Back, so the count climbs from 1 to 9
				// in step with i.
				Assert.True(Run(() => Server.Bets.Count == i + 1));
				Back();
			}
			foreach (var id in player.Cards[0])
			{
				Server.FinishRace(id);
			}

			Assert.True(Run(() => Find<BingoWinView>() != null && Label(Find<BingoWinView>(), "winAmountLabel").text != "", 30));
			// The coins are read before collecting so the rise can be compared with the label,
			// e.g. 5000 before and 7500 after must match a win of 2500.
			var coins = player.Coins;
			var win = Label(Find<BingoWinView>(), "winAmountLabel").text;
			// Its share button: the first press signs in to Facebook, the next shares the win through the window's own publisher.
			var share = Child(Find<BingoWinView>(), "shareButton");
			UICamera.Click(share);
			Assert.True(Run(() => Facebook.Unity.FB.IsLoggedIn && player.SocialId == "fb-ann"));
			UICamera.Click(share);
			var post = Facebook.Unity.FB.LastFeedShare;
			// LastFeedShare is read again on each check, since the share can arrive on a later
			// frame.
			Assert.True(Run(() => (post = Facebook.Unity.FB.LastFeedShare) != null));
			Assert.Equal(("Racing BINGO WIN on 'BelnoRix'", "Wow!! I just won BelnoRix Racing Bingo!! Amazing!!"), (post.LinkCaption, post.LinkDescription));
			// The picture URL contains the server's Port, so the expected value is built at run
			// time.
			Assert.Equal("http://fbcdn.racingapp.example//127.0.0.1:" + Port + "/rest/facebook/photo-1.png", post.Picture.ToString());
			UICamera.Click(Child(Find<BingoWinView>(), "collectButton"));

			Assert.True(Run(() => player.Coins > coins));
			Assert.Equal(win, (player.Coins - coins).ToString());
			Assert.All(Server.Bets, b => Assert.Equal(GameServer.BetStatus.Closed, b.Status));
		}

		/// <summary>
		/// Bets on the last-placed runner, so the bet is lost once the race finishes. Collecting it
		/// opens a paid second-chance offer, which is declined once and then bought, and the
		/// store's refusal leaves the bet Lost.
		/// </summary>
		[Fact]
		public void ALostBingoRaceOffersANewBetThatTheUnpaidStoreRefuses()
		{
			var card = OpenBingo();
			var race = Server.Races[Server.Players[SystemInfo.deviceUniqueIdentifier].Cards[0][0]];
			// Ordering by Place and taking the last runner picks the highest place number, the
			// runner that finishes last.
			PlaceBet(RaceViews(card)[0], race.Runners.OrderBy(r => r.Place).Last().Number);
			Assert.True(Run(() => Server.Bets.Any()));
			Back();
			Server.FinishRace(race.Id);

			Collect(RaceViews(card)[0].gameObject);
			NewBingoBetView offer = null;
			// Shown with its buy button once its purchase mediator holds it (the login button hidden).
			Assert.True(Run(() => (offer = Find<NewBingoBetView>()) != null && !Child(offer, "loginButton").activeSelf));
			// The expected price joins its two lines with Environment.NewLine, so it follows the
			// platform's line ending.
			Assert.Equal("NEW CHANCE" + System.Environment.NewLine + "FOR $0.99", Label(offer, "priceLabel").text);
			CloseOffer(offer);
			Collect(RaceViews(card)[0].gameObject);
			Assert.True(Run(() => (offer = Find<NewBingoBetView>()) != null && !Child(offer, "loginButton").activeSelf));
			UICamera.Click(Child(offer, "buyButton"));

			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'New BINGO bet' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			Assert.Equal(GameServer.BetStatus.Lost, Server.Bets.Single().Status);
		}

		/// <summary>
		/// With BingoCards set to 1, the grid holds exactly one thumbnail.
		/// </summary>
		[Fact]
		public void ASingleBingoCardIsShownWithItsThumbnail()
		{
			OpenBingo(1);

			Assert.Single(Child(Find<BingoCardGridView>(), "grid").GetComponentsInChildren<BingoCardThumbnailView>());
		}

		[Fact]
		public void AThumbnailClickedInTheGridShowsItsCard()
		{
			var card = OpenBingo();

			// Clicking the second thumbnail (index 1) must refill the same card view with the
			// second card's course names.
			UICamera.Click(Child(Find<BingoCardGridView>(), "grid").GetComponentsInChildren<BingoCardThumbnailView>()[1].gameObject);

			var races = Server.Players[SystemInfo.deviceUniqueIdentifier].Cards[1].Select(id => Server.Races[id].Course.Name).ToList();
			Assert.True(Run(() => RaceViews(card).Select(v => Label(v, "racecourseNameLabel").text).SequenceEqual(races)));
		}

		[Fact]
		public void AnAWStageShowsItsRacesOnTheGlobeAndTheStagesInTheProgressPanel()
		{
			OpenAroundTheWorld();

			// Distinct matters here: waiting races at the same course share one pin, so three
			// races at two courses give 2 pins. Only races starting within HorizonMinutes of the
			// server's Now count.
			var places = Server.Races.Values.Where(r => r.StatusAt(Server.Now) == GameServer.RaceStatus.Waiting && r.Start <= Server.Now.AddMinutes(Server.Data.HorizonMinutes))
				.Select(r => r.Course.Name).Distinct();
			Assert.Equal(places.Count(), Pins().Count);
			Assert.Equal(new[] { "1", "2" }, StageNumbers());
			// Before any bet, the info panel's button reads Restart Stage and its status asks for
			// a bet.
			Assert.Equal("Restart Stage", Label(Find<AroundTheWorld.AWInfoPanelView>(), "nextStageLabel").text);
			Assert.Equal("PLACE YOUR BET", Label(Find<AroundTheWorld.AWInfoPanelView>(), "statusLabel").text);
		}

		/// <summary>
		/// A bet on the first pin's race becomes an AroundTheWorld bet on that race and lists it
		/// alone in the Stage 1 view.
		/// </summary>
		[Fact]
		public void AnAWRacePickedOnTheGlobeGetsItsBetAndJoinsTheStage()
		{
			OpenAroundTheWorld();

			var race = OpenRace(Pins()[0].gameObject);
			Bet(race.Runners[0].Number);

			Assert.True(Run(() => Server.Bets.Any()));
			Assert.Equal((GameServer.BetType.AroundTheWorld, race.Id), (Server.Bets.Single().Type, Server.Bets.Single().EventId));
			Back();
			var stage = Find<AWStageView>();
			Assert.True(Run(() => Label(stage, "stageNumberLabel").text == "Stage 1" && StageRaceNames(stage).SequenceEqual(new[] { race.Course.Name })));
		}

		/// <summary>
		/// Winning the only race of stage 1 turns the info button into Next Stage. Pressing it pays
		/// coins, moves the player to stage 2 and adds icon 3 to the progress panel.
		/// </summary>
		[Fact]
		public void AWonStageIsClosedAndThePlayerGoesOnToTheNextStage()
		{
			OpenAroundTheWorld();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			var race = OpenRace(Pins()[0].gameObject);
			Bet(race.Runners.First(r => r.Place == 1).Number);
			Assert.True(Run(() => Server.Bets.Any()));
			Back();
			Server.FinishRace(race.Id);

			var info = Find<AroundTheWorld.AWInfoPanelView>();
			Assert.True(Run(() => Child(info, "nextStageButton").activeSelf && Label(info, "nextStageLabel").text == "Next Stage", 30));
			var coins = player.Coins;
			UICamera.Click(Child(info, "nextStageButton"));

			Assert.True(Run(() => player.Stage == 2));
			// Compared without Run, since Run has already waited for the stage change.
			Assert.True(player.Coins > coins);
			Assert.True(Run(() => StageNumbers().SequenceEqual(new[] { "1", "2", "3" }) && Label(info, "nextStageLabel").text == "Restart Stage"));
		}

		/// <summary>
		/// After a lost race, the abort button clears the player's GameStart to DateTime.MinValue,
		/// empties StageEvents and the stage grid, and hides itself.
		/// </summary>
		[Fact]
		public void AnAWGameWithALostRaceIsRestartedFromTheInfoPanel()
		{
			OpenAroundTheWorld();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			LoseAWRace();

			var info = Find<AroundTheWorld.AWInfoPanelView>();
			Assert.True(Run(() => Child(info, "abortGameButton").activeSelf, 30));
			UICamera.Click(Child(info, "abortGameButton"));

			Assert.True(Run(() => player.GameStart == System.DateTime.MinValue));
			Assert.Empty(player.StageEvents);
			Assert.True(Run(() => !Child(info, "abortGameButton").activeSelf && !StageRaceNames(Find<AWStageView>()).Any()));
		}

		/// <summary>
		/// Collecting a lost race while a free replacement remains uses it up: FreeReplaces ends at
		/// 0, the race leaves the stage and the bet is Closed.
		/// </summary>
		[Fact]
		public void ALostAWRaceIsReplacedFreeWhileAFreeReplacementLasts()
		{
			OpenAroundTheWorld();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			Collect(LoseAWRace());

			Assert.True(Run(() => player.FreeReplaces == 0 && !StageRaceNames(Find<AWStageView>()).Any()));
			Assert.Equal(GameServer.BetStatus.Closed, Server.Bets.Single().Status);
		}

		[Fact]
		public void ALostAWRaceWithoutFreeReplacementsOffersAPaidOneThatTheUnpaidStoreRefuses()
		{
			OpenAroundTheWorld();
			var player = Server.Players[SystemInfo.deviceUniqueIdentifier];
			// Set before the race is lost, so that collecting it finds no free replacement.
			player.FreeReplaces = 0;
			var tile = LoseAWRace();
			Collect(tile);
			NewAWBetView offer = null;
			Assert.True(Run(() => (offer = Find<NewAWBetView>()) != null && Child(offer, "content").activeSelf));
			Assert.Equal("NEW CHANCE" + System.Environment.NewLine + "FOR $0.99", Label(offer, "priceLabel").text);
			CloseOffer(offer);
			Collect(tile);
			Assert.True(Run(() => (offer = Find<NewAWBetView>()) != null && Child(offer, "content").activeSelf));
			UICamera.Click(Child(offer, "buyButton"));

			Assert.True(Run(() => NotificationClient.LastNotify != null));
			Assert.Equal("Your 'New AROUND THE WORLD bet' buy has not been completed: Payment declined. Please try again.", NotificationClient.LastNotify.Message);
			// The refused purchase keeps the lost race as the player's only stage event.
			Assert.Equal(new[] { Server.Bets.Single().EventId }, player.StageEvents);
		}

		// Declines the offer by its close button: it closes, and the coins and the lost bet stay as they were.
		private void CloseOffer(Component offer)
		{
			var coins = Label(Find<TopBarView>(), "coinsLabel").text;
			UICamera.Click(Child(offer, "closeButton"));
			// offer is never reassigned, so this holds only through the engine's Object equality,
			// which treats a destroyed window as null.
			Assert.True(Run(() => offer == null));
			Run(() => false, 1);
			Assert.Equal(coins, Label(Find<TopBarView>(), "coinsLabel").text);
			Assert.Equal(GameServer.BetStatus.Lost, Server.Bets.Single().Status);
		}

		// Bets on the last runner of the first pin's race, back to the globe; the race finishes and its stage tile shows it lost.
		private GameObject LoseAWRace()
		{
			var race = OpenRace(Pins()[0].gameObject);
			Bet(race.Runners.OrderBy(r => r.Place).Last().Number);
			Assert.True(Run(() => Server.Bets.Any()));
			Back();
			Server.FinishRace(race.Id);
			AWRaceView tile = null;
			// The tile is awaited until it shows raceLostView and hides canBetView, so callers get
			// it already marked lost.
			Assert.True(Run(() => (tile = Child(Find<AWStageView>(), "grid").GetComponentInChildren<AWRaceView>()) != null
				&& Child(tile, "raceLostView").activeSelf && !Child(tile, "canBetView").activeSelf));
			return tile.gameObject;
		}

		// The host's start, the Around the World game's button, and the globe's pins shown.
		private void OpenAroundTheWorld()
		{
			StartServer();
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			UICamera.Click(GameObject.Find("AWGameButton"));
			Assert.True(Run(() => Find<AroundTheWorld.AWLocationPinManager>() != null && Pins().Any() && StageNumbers().Any()));
		}

		private static List<AroundTheWorld.AWLocationPinView> Pins()
		{
			return Child(Find<AroundTheWorld.AWLocationPinManager>(), "locationPinContainer").GetComponentsInChildren<AroundTheWorld.AWLocationPinView>().ToList();
		}

		// The numbers on the stage icons of the progress panel.
		private static List<string> StageNumbers()
		{
			return Child(Find<AroundTheWorld.AWProgressView>(), "stagesHolder").GetComponentsInChildren<AroundTheWorld.AWStateView>()
				.Select(s => Label(s, "numberLabel").text).ToList();
		}

		private static IEnumerable<string> StageRaceNames(AWStageView stage)
		{
			return Child(stage, "grid").GetComponentsInChildren<AWRaceView>().Select(v => Label(v, "racecourseNameLabel").text);
		}

		// The host's start, the Bingo game's button, and the first card shown.
		private BingoCardView OpenBingo(int cards = 3)
		{
			StartServer();
			// Set between StartServer and StartGame, so the client's first load already sees that
			// many cards.
			Server.Data.BingoCards = cards;
			StartGame();
			Assert.True(Run(() => Label(Find<TopBarView>(), "coinsLabel").text == "10000"));
			UICamera.Click(GameObject.Find("BingoGameButton"));
			// Nine race views with course names mean the card is filled in, so callers can read
			// its races at once.
			Assert.True(Run(() => Find<BingoCardView>() != null && RaceViews(Find<BingoCardView>()).Count == 9
				&& RaceViews(Find<BingoCardView>()).All(v => Label(v, "racecourseNameLabel").text != "")));
			return Find<BingoCardView>();
		}

		// Back from the race to the game.
		private static void Back()
		{
			UICamera.Click(Child(Find<RaceBettingView>(), "cancelButton"));
		}

		private static List<BingoRaceView> RaceViews(BingoCardView card)
		{
			return Child(card, "raceGrid").GetComponentsInChildren<BingoRaceView>().ToList();
		}

		// Opens the race, picks the runner of that number and places the bet.
		private void PlaceBet(Component raceView, int number)
		{
			OpenRace(raceView.gameObject);
			Bet(number);
		}

		// The server's race that the click opens.
		private GameServer.Race OpenRace(GameObject clicked)
		{
			UICamera.Click(clicked);
			var betting = Find<RaceBettingView>();
			Assert.True(Run(() => betting != null && betting.RaceInfo != null));
			// The RaceInfo's event id keys Server.Races, which ties the opened view back to the
			// server's race.
			return Server.Races[betting.RaceInfo.EventKey.EventId];
		}

		// Opens the finished race and collects its bets from the slip's results window.
		private void Collect(GameObject clicked)
		{
			OpenRace(clicked);
			GameObject collect = null;
			// collect is read again on each check, since the slip's button may appear only after
			// the results load.
			Assert.True(Run(() => (collect = Child(Find<BettingSlipView>(), "collectButton")) != null && collect.activeInHierarchy));
			UICamera.Click(collect);
		}

		// Picks the runner of that number in the open race and places the bet.
		private static void Bet(int number)
		{
			var betting = Find<RaceBettingView>();
			CompetitorViewCommon row = null;
			// Rows are matched by their numberLabel text, so number 7 finds the row whose label
			// reads 7. The rows are read again on each check until that row exists.
			Assert.True(Run(() => (row = betting.GetComponentsInChildren<CompetitorViewCommon>().FirstOrDefault(c => Label(c, "numberLabel").text == number.ToString())) != null));
			UICamera.Click(Child(row, "button"));
			UICamera.Click(Child(betting, "placeBetButton"));
		}
	}
}
