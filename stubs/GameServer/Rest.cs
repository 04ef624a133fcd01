// Stand-in for the game server's REST commands (the paths of BelnoRix.Networking.Client), answered from the in-memory state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		private static readonly string[] SportNames = { "", "flat race", "greyhound race", "trotting race", "jumps race" };

		private Dictionary<string, Func<JsonObject, JsonObject>> Routes()
		{
			return new Dictionary<string, Func<JsonObject, JsonObject>>
			{
				["customers/login"] = Login,
				["events/upcomingraces"] = UpcomingRaces,
				["events/inplayraces"] = q => Ok().With("data", Array(Visible(P(q)).Where(InPlay).Select(r => RaceJson(r)))),
				["participants/racedetails"] = RaceDetails,
				["bets/placebet"] = q => PlaceBet(q, BetType.Lobby),
				["bingo/placebet"] = q => PlaceBet(q, BetType.Bingo),
				["aroundworld/placebet"] = q => PlaceBet(q, BetType.AroundTheWorld),
				["bets/placeinplaybet"] = PlaceInPlayBet,
				["bets/closebets"] = q => CloseBets(q, false),
				["bingo/closebets"] = q => CloseBets(q, true),
				["bets/activebets"] = q => Ok().With("bets", BetsJson(P(q), b => (int)b.Type == Long(q["betType"]))),
				["bonuses/daily"] = DailyBonus,
				["bonuses/welcome"] = q => Bonus(q, p => (p.WelcomeTaken ? 0 : Data.WelcomeBonus) + (p.SocialTaken || string.IsNullOrEmpty(p.SocialId) ? 0 : Data.SocialLoginBonus),
					p => { p.WelcomeTaken = true; p.SocialTaken |= !string.IsNullOrEmpty(p.SocialId); }),
				["player/collectlikebonus"] = q => Bonus(q, p => p.LikeTaken ? 0 : Data.LikeBonus, p => p.LikeTaken = true),
				["player/data"] = q => Ok().With("player", PlayerJson(P(q))),
				["player/revisionversions"] = Revisions,
				["settings/constants"] = Settings,
				["racecoursecontexts/"] = RacecourseContexts,
				["transactions/set"] = Purchase,
				["customers/leaders"] = q => Leaders(q, p => p.Level * 1e12 + p.Experience, p => new JsonObject { ["level"] = p.Level }),
				["customers/winleaders"] = q => Leaders(q, p => (p.BetCount > 0 ? p.WinCount / (double)p.BetCount : 0) * 1e9 + p.WinCount, p => new JsonObject { ["winCount"] = p.WinCount, ["betCount"] = p.BetCount }),
				["bingo/leaders"] = q => Leaders(q, p => p.BingoWins, p => new JsonObject { ["bingoWins"] = p.BingoWins }),
				["aroundworld/leaders"] = q => Leaders(q, p => Math.Max(p.AwBestScore, p.AwTotalWin), p => new JsonObject { ["score"] = Math.Max(p.AwBestScore, p.AwTotalWin), ["stage"] = Math.Max(p.AwBestStage, p.Stage) }),
				["customers/friendscores"] = FriendScores,
				["customers/setpush"] = q => SetPush(q, Text(q["data"])),
				["customers/clearpush"] = q => SetPush(q, null),
				["customers/moneybox"] = q => Ok().With("moneyBoxCoins", P(q).MoneyBox),
				["customers/dealoftheday"] = DealOfTheDay,
				["customers/live-token-request"] = q => Ok().With("data", P(q).LiveToken = Guid.NewGuid().ToString("N")),
				["events/comments"] = q => Ok().With("data", RaceComment(R(q["eventID"]))),
				["participants/comments"] = ParticipantComments,
				["events/lastjackpotevents"] = JackpotEvents,
				["bingo/cards"] = BingoCards,
				["bingo/replaceevent"] = ReplaceBingoEvent,
				["aroundworld/events"] = q => Ok().With("events", Array(Upcoming().Except(P(q).StageEvents.Select(id => Races[id])).Select(r => RaceJson(r)))),
				["aroundworld/currentstage"] = q => Ok().With("events", RacesJson(P(q).StageEvents)),
				["aroundworld/stagehistory"] = q => Ok().With("eventsByLevel", Array(P(q).History.Select(RacesJson))),
				["aroundworld/gamedata"] = AWGameData,
				["aroundworld/closestage"] = q => CloseAW(q, false),
				["aroundworld/closegame"] = q => CloseAW(q, true),
				["aroundworld/replacebet"] = ReplaceAWBet
			};
		}

		private Player P(JsonObject request)
		{
			return Players.TryGetValue(Text(request["deviceID"]) ?? string.Empty, out var player) ? player : throw new Fail("NOT_LOGGED_IN", "Unknown device: log in first");
		}

		private Race R(JsonNode eventId)
		{
			return Races.TryGetValue(Long(eventId?["itemID"]), out var race) ? race : throw new Fail("NOT_FOUND", "Unknown event");
		}

		private static Fail Refused(int result)
		{
			return new Fail("FAILED", "Bet refused", result);
		}

		private JsonObject Login(JsonObject q)
		{
			var device = Text(q["deviceID"]);
			if (string.IsNullOrEmpty(device))
				throw new Fail("BAD_REQUEST", "No device id");
			if (!Players.TryGetValue(device, out var player))
			{
				var id = (++nextId).ToString(CultureInfo.InvariantCulture);
				Players[device] = player = new Player { DeviceId = device, CustomerId = id, Name = "Player " + id, Coins = Data.StartCoins, FreeReplaces = Data.AwFreeReplaces };
			}
			var social = Text(q["appToken"]);
			// A Facebook access token stands for its account, named before the ':' in the Facebook stand-in's tokens.
			if (!string.IsNullOrEmpty(social))
				player.SocialId = social.Split(':')[0];
			player.Token = Guid.NewGuid().ToString("N");
			UpdateDeal(player);
			return Ok().With("token", player.Token).With("customerID", player.CustomerId);
		}

		/// <summary>One deal of the day a player and UTC day: it runs for its duration from the first visit of the day.</summary>
		private void UpdateDeal(Player player)
		{
			if (player.DealDay != Now.Date && Data.Deal.Pack != "-1")
			{
				player.DealDay = Now.Date;
				player.DealEnd = Now.AddMinutes(Data.Deal.DurationMinutes);
				player.Revision++;
			}
		}

		private JsonObject UpcomingRaces(JsonObject q)
		{
			var player = P(q);
			var types = (q["eventTypes"] as JsonArray)?.Select(t => (int)Long(t)).ToList() ?? new List<int> { 1, 2, 3, 4 };
			// The client reads each type's "events" inside its "data" item (its serializer is a cursor, positioned on the item).
			var answer = Versioned().With("data", Array(types.Select(t => new JsonObject { ["type"] = t, ["events"] = Array(Visible(player).Where(r => r.Sport == t).Select(r => RaceJson(r))) })))
				.With("player", PlayerJson(player)).With("bets", BetsJson(player, b => true));
			AddMisc(answer, player);
			return answer;
		}

		private JsonObject RaceDetails(JsonObject q)
		{
			var player = P(q);
			var race = R(q["eventID"]);
			var answer = Versioned().With("player", PlayerJson(player)).With("bets", BetsJson(player, b => b.EventId == race.Id && (int)b.Type == Long(q["betType"])))
				.With("data", RaceJson(race, true));
			AddMisc(answer, player);
			return answer;
		}

		/// <summary>Regular, Bingo and Around the World bets: checks in the order of PlaceBetResult, then takes the stakes and adds the experience.</summary>
		private JsonObject PlaceBet(JsonObject q, BetType type)
		{
			var player = P(q);
			var race = R(q["eventID"]);
			var items = (q["bets"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
			var mine = OpenBets(player).Where(b => b.EventId == race.Id && b.Type == type).ToList();
			var level = LevelOf(player.Level);
			if (race.StatusAt(Now) != RaceStatus.Waiting)
				throw Refused(3);
			if (type == BetType.Bingo)
			{
				var position = Long(q["position"]) - 1;
				if (position < 0 || position / 9 >= player.Cards.Count || player.Cards[(int)(position / 9)][position % 9] != race.Id)
					throw Refused(15);
				if (mine.Count > 0)
					throw Refused(13);
			}
			if (items.Count == 0 || mine.Count + items.Count > MaxBets(type, race.Runners.Count))
				throw Refused(mine.Count > 0 ? 9 : 10);
			if (race.Data.Jackpot > 0 && player.Level < race.Data.MinLevelToBet)
				throw Refused(12);
			var bets = new List<Bet>();
			foreach (var item in items)
			{
				var runner = race.Runners.FirstOrDefault(r => r.Id == Long(item["participantID"])) ?? throw Refused(6);
				if (mine.Concat(bets).Any(b => b.ParticipantId == runner.Id))
					throw Refused(9);
				if (Long(item["numerator"]) != runner.Num || Long(item["denumerator"]) != runner.Den)
					throw Refused(4);
				var stake = Long(item["stake"]);
				if (level.StakeOptions.Length > 0 && (stake < level.StakeOptions.Min() || stake > level.StakeOptions.Max()) || stake <= 0)
					throw Refused(11);
				bets.Add(new Bet
				{
					Id = (++nextId).ToString(CultureInfo.InvariantCulture), DeviceId = player.DeviceId, EventId = race.Id, Sport = race.Sport, ParticipantId = runner.Id,
					Stake = stake, Num = runner.Num, Den = runner.Den, Type = type, Multiplier = type == BetType.Lobby && race.Data.Highlighted ? Data.RodWinMultiplier : 1
				});
			}
			var total = bets.Sum(b => b.Stake);
			if (total > player.Coins)
				throw Refused(2);
			if (type == BetType.AroundTheWorld && !player.StageEvents.Contains(race.Id))
			{
				if (player.StageEvents.Count >= player.Stage)
					throw Refused(17);
				if (player.StageEvents.Any(id => Races[id].Course.Country == race.Course.Country))
					throw Refused(16);
				player.StageEvents.Add(race.Id);
				if (player.GameStart == DateTime.MinValue)
					player.GameStart = Now;
				if (player.StageStart == DateTime.MinValue)
					player.StageStart = Now;
			}
			Bets.AddRange(bets);
			player.Coins -= total;
			AddExperience(player, total);
			player.Revision++;
			return Ok().With("player", PlayerJson(player)).With("bets", BetsJson(player, b => b.EventId == race.Id && b.Type == type));
		}

		/// <summary>The slot machine on a race in play: the server picks as many runners as the field allows and settles them at once.</summary>
		private JsonObject PlaceInPlayBet(JsonObject q)
		{
			var player = P(q);
			var race = R(q["eventID"]);
			var type = q["betType"] != null ? (BetType)Long(q["betType"]) : BetType.Lobby;
			var stake = Long(q["stake"]);
			var count = MaxBets(BetType.Lobby, race.Runners.Count);
			var level = LevelOf(player.Level);
			if (!InPlay(race))
				throw Refused(12);
			if (level.StakeOptions.Length > 0 && (stake < level.StakeOptions.Min() || stake > level.StakeOptions.Max()) || stake <= 0)
				throw Refused(11);
			if (stake * count > player.Coins)
				throw Refused(2);
			var random = new Random(Data.Seed + (int)nextId);
			foreach (var runner in race.Runners.OrderBy(r => random.Next()).Take(count).ToList())
			{
				var bet = new Bet
				{
					Id = (++nextId).ToString(CultureInfo.InvariantCulture), DeviceId = player.DeviceId, EventId = race.Id, Sport = race.Sport, ParticipantId = runner.Id,
					Stake = stake, Num = runner.Num, Den = runner.Den, Type = type
				};
				Bets.Add(bet);
				Settle(bet, race);
			}
			player.Coins -= stake * count;
			AddExperience(player, stake * count);
			return Ok().With("player", PlayerJson(player)).With("bets", BetsJson(player, b => b.EventId == race.Id && b.Type == type));
		}

		/// <summary>Pays the settled bets and closes them: a won bet its place win (and a jackpot share once a race), a cancelled one its stake;
		/// a Bingo card whose every race is won pays BingoMultiplier times.</summary>
		private JsonObject CloseBets(JsonObject q, bool bingo)
		{
			var player = P(q);
			var ids = new HashSet<string>((q["ids"] as JsonArray ?? new JsonArray()).Select(Text));
			var closing = OpenBets(player).Where(b => ids.Contains(b.Id) && b.Status != BetStatus.Waiting).ToList();
			double total = 0;
			if (bingo)
			{
				foreach (var card in player.Cards)
				{
					var cardBets = closing.Where(b => card.Contains(b.EventId)).ToList();
					var win = cardBets.Where(b => b.Status != BetStatus.Lost).Sum(b => PlaceWin(b, Races[b.EventId].Runners.Count, 1));
					if (cardBets.Count > 0 && IsWinningCard(player, card))
					{
						win *= Data.BingoMultiplier;
						player.BingoWins++;
					}
					total += win;
				}
			}
			else
			{
				total = Winnings(closing);
			}
			closing.ForEach(b => b.Status = BetStatus.Closed);
			var coins = (long)Math.Round(total);
			player.Coins += coins;
			player.Revision++;
			return Ok().With("data", coins);
		}

		private double Winnings(IEnumerable<Bet> bets)
		{
			return bets.GroupBy(b => b.EventId).Sum(g => g.Sum(b => b.Status == BetStatus.Cancelled ? b.Stake : b.Status == BetStatus.Won ? PlaceWin(b, Races[g.Key].Runners.Count, b.Multiplier) : 0)
				+ (g.Any(b => b.Status == BetStatus.Won) ? Races[g.Key].JackpotPayoff : 0));
		}

		/// <summary>As the client's card summary: every race bet on and won, none lost, waiting or still open to bet.</summary>
		private bool IsWinningCard(Player player, long[] card)
		{
			var now = Now;
			var anyWon = false;
			foreach (var id in card)
			{
				var bets = OpenBets(player).Where(b => b.Type == BetType.Bingo && b.EventId == id).ToList();
				if (bets.Count == 0 ? Races[id].StatusAt(now) == RaceStatus.Waiting : bets.All(b => b.Status != BetStatus.Won))
					return false;
				anyWon |= bets.Count > 0;
			}
			return anyWon;
		}

		private JsonObject DailyBonus(JsonObject q)
		{
			var player = P(q);
			if (player.BonusTime.AddMinutes(Data.BonusIntervalMinutes) > Now)
				throw new Fail("BONUS_NOT_READY", "The daily bonus is not due yet");
			player.Coins += LevelOf(player.Level).DailyBonus;
			player.BonusTime = Now.AddSeconds(-Now.Second).AddMilliseconds(-Now.Millisecond);
			player.Revision++;
			return Ok().With("data", PlayerJson(player));
		}

		private JsonObject Bonus(JsonObject q, Func<Player, long> amount, Action<Player> take)
		{
			var player = P(q);
			var coins = amount(player);
			if (coins <= 0)
				throw new Fail("ALREADY_COLLECTED", "The bonus was collected already");
			player.Coins += coins;
			take(player);
			player.Revision++;
			return Ok().With("data", PlayerJson(player));
		}

		private JsonObject Revisions(JsonObject q)
		{
			var player = P(q);
			return Versioned().With("playerRevision", player.Revision).With("awBetsRevision", player.Revision)
				.With("awStageHistoryRevision", player.Revision).With("awGameDataRevision", player.Revision);
		}

		private JsonObject Settings(JsonObject q)
		{
			JsonArray Pairs(int[][] table, string value)
			{
				return Array(table.Select(e => new JsonObject { ["minParticipants"] = e[0], [value] = e[1] }));
			}
			var answer = Ok().With("settingsRevisionTimestamp", SettingsRevision).With("bonusInterval", Data.BonusIntervalMinutes).With("bingoMultiplier", Data.BingoMultiplier)
				.With("winPlaceCounts", Pairs(WinPlaceCounts, "winPlaces")).With("betSettings", Pairs(BetCounts, "maxBets"))
				.With("bingoBetSettings", Pairs(new[] { new[] { 2, 1 } }, "maxBets")).With("bingoATWSettings", Pairs(new[] { new[] { 2, 1 } }, "maxBets"))
				.With("broadcasts", Array(Data.Broadcasts.Select(b => new JsonObject { ["broadcastCode"] = b.Key, ["broadcastURL"] = b.Value }))).With("assetsBundleUri", BaseUrl).With("dataUri", BaseUrl).With("liveOddsConnectionUri", LiveOddsUrl)
				.With("rodWinMultiplier", Data.RodWinMultiplier).With("inPlayExpiring", Data.InPlayExpiringSeconds).With("socialLoginBonusAmount", Data.SocialLoginBonus)
				.With("levels", Array(Data.Levels.Select(l => new JsonObject
				{
					["level"] = l.Level, ["experience"] = l.Experience, ["dailyBonus"] = l.DailyBonus, ["levelBonus"] = l.LevelBonus, ["stakeOptions"] = Array(l.StakeOptions.Select(s => (JsonNode)s))
				})))
				.With("coinsPackages", Array(Data.CoinPacks.Select(c => new JsonObject { ["id"] = c.Id, ["coins"] = c.Coins, ["addedPercent"] = c.AddedPercent, ["description"] = c.Description })));
			if (Data.AppVersion != null)
				answer["appVersion"] = Data.AppVersion;
			if (Data.SupportMail != null)
				answer["supportMail"] = Data.SupportMail;
			return answer;
		}

		/// <summary>GET {data}/racecoursecontexts/{platform}/{api}: the scene of each racecourse of the data file, for any country
		/// ("-1"), each in the asset bundle of its scene (served by this server under {assetsBundleUri}/{platform}/v60).</summary>
		private JsonObject RacecourseContexts(JsonObject q)
		{
			return Ok().With("racecourseContexts", Array(Data.Courses.Select(c => new JsonObject
			{
				["key"] = c.Name, ["countryId"] = "-1", ["sceneName"] = c.Scene, ["assetBundlePath"] = "/racecourses/" + c.Scene.ToLowerInvariant() + ".unity3d", ["version"] = 0, ["isFlyoverEnabled"] = false, ["sportEventType"] = c.Sport
			}))).With("generalAssetBundles", new JsonArray());
		}

		/// <summary>transactions/set: a coin pack pays its coins plus its added percent (the deal of the day's pack: its multiplier
		/// while the deal runs), the money box pays its coins; a token already used answers "DUPLICATE".</summary>
		private JsonObject Purchase(JsonObject q)
		{
			var player = P(q);
			var sku = Text(q["originalProductID"]);
			var pack = Data.CoinPacks.FirstOrDefault(c => c.Sku == sku);
			if (pack == null && sku != Data.MoneyBoxSku)
				throw new Fail("UNKNOWN_PRODUCT", "Unknown product " + sku);
			UsePurchase(q);
			if (pack == null)
			{
				player.Coins += player.MoneyBox;
				player.MoneyBox = 0;
			}
			else if (pack.Id == Data.Deal.Pack && player.DealEnd > Now)
			{
				player.Coins += pack.Coins * Data.Deal.Multiplier;
				player.DealEnd = DateTime.MinValue;
			}
			else
			{
				player.Coins += pack.Coins + pack.Coins * pack.AddedPercent / 100;
			}
			player.Revision++;
			return Ok();
		}

		private void UsePurchase(JsonObject q)
		{
			var token = Text(q["token"]);
			if (!string.IsNullOrEmpty(token) && !PurchaseTokens.Add(token))
				throw new Fail("DUPLICATE", "The purchase was applied already");
		}

		private JsonObject DealOfTheDay(JsonObject q)
		{
			var player = P(q);
			UpdateDeal(player);
			return Ok().With("dailyDealCoinsPack", player.DealEnd > Now ? Data.Deal.Pack : "-1").With("dailyDealCoinsMultiplier", Data.Deal.Multiplier)
				.With("dailyDealDuration", Data.Deal.DurationMinutes * 60);
		}

		private JsonObject Leaders(JsonObject q, Func<Player, double> score, Func<Player, JsonObject> fields)
		{
			var me = P(q);
			var ranked = Players.Values.OrderByDescending(score).ThenBy(p => p.CustomerId).ToList();
			var size = q["pageSize"] != null ? (int)Long(q["pageSize"]) : 100;
			return fields(me).With("status", "SUCCESS").With("place", ranked.IndexOf(me) + 1).With("data", Array(ranked.Take(size).Select(p => fields(p).With("id", p.UserId))));
		}

		private JsonObject FriendScores(JsonObject q)
		{
			P(q);
			var ids = new HashSet<string>((q["appIdentifiers"] as JsonArray ?? new JsonArray()).Select(Text));
			return Ok().With("data", Array(Players.Values.Where(p => p.SocialId != null && ids.Contains(p.SocialId))
				.Select(p => new JsonObject { ["id"] = p.SocialId, ["level"] = p.Level, ["coins"] = p.Coins })));
		}

		private JsonObject SetPush(JsonObject q, string token)
		{
			P(q).PushToken = token;
			return Ok();
		}

		private string RaceComment(Race race)
		{
			var favourite = race.Runners.OrderBy(r => r.Num / (double)r.Den).First();
			var text = string.Format(CultureInfo.InvariantCulture, "{0} {1:HH:mm}: a {2} of {3} runners over {4}m. Favourite {5} at {6}/{7}.",
				race.Course.Name, race.Start, SportNames[race.Sport], race.Runners.Count, race.Data.Distance / 100, favourite.Data.Name, favourite.Num, favourite.Den);
			return race.StatusAt(Now) == RaceStatus.Finished ? text + " Won by " + race.Runners.First(r => r.Place == 1).Data.Name + "." : text;
		}

		private JsonObject ParticipantComments(JsonObject q)
		{
			var race = R(q["eventID"]);
			var finished = race.StatusAt(Now) == RaceStatus.Finished;
			return Ok().With("data", Array(race.Runners.Select(r => new JsonObject
			{
				["participantID"] = r.Id,
				["comment"] = string.Format(CultureInfo.InvariantCulture, "No. {0} {1}{2}, priced at {3}/{4}{5}.", r.Number, r.Data.Name,
					r.Data.Jockey != null ? " ridden by " + r.Data.Jockey : string.Empty, r.Num, r.Den, finished ? ", finished " + r.Place : string.Empty)
			})));
		}

		private JsonObject JackpotEvents(JsonObject q)
		{
			P(q);
			return Ok().With("jackpotEvents", Array(Races.Values.Where(r => r.Settled && r.Data.Jackpot > 0).OrderByDescending(r => r.Finish).Take(10).Select(r => new JsonObject
			{
				["eventID"] = Key(r), ["raceCourse"] = r.Course.Name, ["startDate"] = Date(r.Start), ["startTime"] = Time(r.Start, "HHmm"),
				["jackpotAmount"] = r.Data.Jackpot, ["payoff"] = r.JackpotPayoff, ["winners"] = Array(r.JackpotWinners.Select(w => (JsonNode)w))
			})));
		}

		/// <summary>Each card holds nine races; a slot whose race can no longer be bet on and holds no open bet gets the next upcoming race.</summary>
		private void UpdateCards(Player player)
		{
			while (player.Cards.Count < Data.BingoCards)
				player.Cards.Add(new long[9]);
			var now = Now;
			var used = new HashSet<long>(player.Cards.SelectMany(c => c));
			var fresh = new Queue<Race>(Upcoming().Where(r => !used.Contains(r.Id)));
			foreach (var card in player.Cards)
			{
				for (int i = 0; i < card.Length; i++)
				{
					var keep = Races.TryGetValue(card[i], out var race) && (race.StatusAt(now) == RaceStatus.Waiting || OpenBets(player).Any(b => b.Type == BetType.Bingo && b.EventId == race.Id));
					if (!keep && fresh.Count > 0)
					{
						card[i] = fresh.Dequeue().Id;
						player.Revision++;
					}
				}
			}
		}

		private JsonObject BingoCards(JsonObject q)
		{
			var player = P(q);
			UpdateCards(player);
			return Versioned().With("bets", BetsJson(player, b => true)).With("data", Array(player.Cards.Where(c => c.All(Races.ContainsKey)).SelectMany(c => c).Select(id => RaceJson(Races[id]))));
		}

		private JsonObject ReplaceBingoEvent(JsonObject q)
		{
			var player = P(q);
			var race = R(q["eventID"]);
			UsePurchase(q);
			OpenBets(player).Where(b => b.Type == BetType.Bingo && b.EventId == race.Id && b.Status != BetStatus.Waiting).ToList().ForEach(b => b.Status = BetStatus.Closed);
			UpdateCards(player);
			return Ok();
		}

		private JsonObject AWGameData(JsonObject q)
		{
			var player = P(q);
			return Ok().With("currentStage", player.Stage).With("score", player.AwTotalWin).With("totalWin", player.AwTotalWin).With("freeBetReplace", player.FreeReplaces)
				.With("currentStageBetLimit", player.Stage)
				.With("gameStartDate", player.GameStart == DateTime.MinValue ? "0" : Date(player.GameStart)).With("gameStartTime", Time(player.GameStart, "HHmmss"))
				.With("stageStartDate", player.StageStart == DateTime.MinValue ? "0" : Date(player.StageStart)).With("stageStartTime", Time(player.StageStart, "HHmmss"));
		}

		/// <summary>Close stage: every stage race won, the stage's winnings paid, the next stage allows one race more. Close game: the
		/// stage's winnings paid and the game starts over.</summary>
		private JsonObject CloseAW(JsonObject q, bool game)
		{
			var player = P(q);
			var bets = OpenBets(player).Where(b => b.Type == BetType.AroundTheWorld && player.StageEvents.Contains(b.EventId)).ToList();
			if (bets.Any(b => b.Status == BetStatus.Waiting))
				throw new Fail("BETS_PENDING", "The stage has bets waiting for their race");
			var complete = player.StageEvents.Count >= player.Stage && player.StageEvents.All(id => bets.Any(b => b.EventId == id && b.Status == BetStatus.Won));
			if (!game && !complete)
				throw new Fail("STAGE_NOT_COMPLETE", "The stage is not complete");
			var coins = (long)Math.Round(Winnings(bets.Where(b => b.Status == BetStatus.Won)));
			bets.ForEach(b => b.Status = BetStatus.Closed);
			player.Coins += coins;
			player.AwTotalWin += coins;
			player.AwBestScore = Math.Max(player.AwBestScore, player.AwTotalWin);
			player.AwBestStage = Math.Max(player.AwBestStage, player.Stage);
			if (game)
			{
				player.Stage = 1;
				player.History.Clear();
				player.AwTotalWin = 0;
				player.FreeReplaces = Data.AwFreeReplaces;
				player.GameStart = player.StageStart = DateTime.MinValue;
			}
			else
			{
				player.History.Add(player.StageEvents.ToList());
				player.Stage++;
				player.StageStart = Now;
			}
			player.StageEvents.Clear();
			player.Revision++;
			return Ok();
		}

		/// <summary>A lost stage race makes room for another: free while freeBetReplace lasts, else bought.</summary>
		private JsonObject ReplaceAWBet(JsonObject q)
		{
			var player = P(q);
			var race = R(q["eventID"]);
			if (OpenBets(player).Any(b => b.Type == BetType.AroundTheWorld && b.EventId == race.Id && b.Status == BetStatus.Waiting))
				throw new Fail("BETS_PENDING", "The race's bet is waiting for its result");
			if (string.IsNullOrEmpty(Text(q["originalProductID"])))
			{
				if (player.FreeReplaces <= 0)
					throw new Fail("NO_FREE_REPLACE", "No free replacement left");
				player.FreeReplaces--;
			}
			else
			{
				UsePurchase(q);
			}
			OpenBets(player).Where(b => b.Type == BetType.AroundTheWorld && b.EventId == race.Id && b.Status != BetStatus.Waiting).ToList().ForEach(b => b.Status = BetStatus.Closed);
			player.StageEvents.Remove(race.Id);
			player.Revision++;
			return Ok();
		}
	}

	internal static class JsonExtensions
	{
		public static JsonObject With(this JsonObject json, string key, JsonNode value)
		{
			json[key] = value;
			return json;
		}
	}
}
