// Stand-in for the game's server: HTTP on 127.0.0.1 (REST under /rest, live odds socket at /liveodds), races and settlement.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	public class Fail : Exception
	{
		public Fail(string code, string message, int? result = null) : base(message)
		{
			Code = code;
			Result = result;
		}

		public string Code { get; }

		/// <summary>The PlaceBetResult code sent as "data" with a refused bet.</summary>
		public int? Result { get; }
	}

	public partial class Server
	{
		public const int DefaultPort = 5080;
		// {competitor count from, value}: win places and the lobby's bets per race (sent in settings/constants too).
		private static readonly int[][] WinPlaceCounts = { new[] { 2, 1 }, new[] { 5, 2 }, new[] { 8, 3 } };
		private static readonly int[][] BetCounts = { new[] { 2, 1 }, new[] { 5, 2 }, new[] { 8, 3 }, new[] { 16, 4 } };

		private HttpListener listener;
		private readonly CancellationTokenSource stopping = new CancellationTokenSource();
		private readonly Dictionary<string, Func<JsonObject, JsonObject>> routes;
		private TimeSpan shift;
		private long nextId = 1000;
		private long lastJackpotEventId;
		private readonly DateTime started = DateTime.UtcNow;

		public object Sync { get; } = new object();
		public GameData Data { get; }
		public Dictionary<string, Player> Players { get; } = new Dictionary<string, Player>();
		public List<Bet> Bets { get; } = new List<Bet>();
		public SortedDictionary<long, Race> Races { get; } = new SortedDictionary<long, Race>();
		public HashSet<string> PurchaseTokens { get; } = new HashSet<string>();
		/// <summary>The paths of the asset bundles downloaded, one entry a download.</summary>
		public List<string> BundleDownloads { get; } = new List<string>();
		/// <summary>The paths of the pictures downloaded, one entry a download.</summary>
		public List<string> PictureDownloads { get; } = new List<string>();
		// A blank PNG of one pixel.
		private static readonly byte[] BlankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");
		/// <summary>The whole minute at or after the start; race templates count their offsets from it.</summary>
		public DateTime Origin { get; }
		public int Port { get; private set; }
		public string BaseUrl => "http://127.0.0.1:" + Port + "/rest";
		public string LiveOddsUrl => "ws://127.0.0.1:" + Port + "/liveodds";
		/// <summary>When set, every answer is the "MAINTENANCE" status.</summary>
		public bool Maintenance { get; set; }
		public int ApiVersion { get; set; } = 60;
		public long SettingsRevision { get; }
		public DateTime Now => DateTime.UtcNow + shift;

		private Server(string dataPath)
		{
			var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
			Data = JsonSerializer.Deserialize<GameData>(File.ReadAllText(dataPath), options);
			var now = DateTime.UtcNow;
			Origin = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc).AddMinutes(1);
			// Each start is a revision of its own, so a client that knew another server's settings fetches these.
			SettingsRevision = (long)(now - DateTime.UnixEpoch).TotalMilliseconds;
			routes = Routes();
			Tick();
		}

		public static Server Start(int port)
		{
			var server = new Server(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "races.json"));
			for (int attempt = 0; ; attempt++)
			{
				var p = port != 0 ? port : FreePort();
				server.listener = new HttpListener();
				server.listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
				server.listener.Prefixes.Add("http://localhost:" + p + "/");
				try
				{
					server.listener.Start();
					server.Port = p;
					break;
				}
				catch (HttpListenerException) when (port == 0 && attempt < 10)
				{
				}
			}
			_ = server.Listen();
			return server;
		}

		public void Stop()
		{
			stopping.Cancel();
			listener.Close();
		}

		public static void Main(string[] args)
		{
			var port = DefaultPort;
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
			}
			var server = Start(port);
			Console.WriteLine("GameServer listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}

		#region Test controls
		/// <summary>Moves the server clock forward: races start and finish, bets settle.</summary>
		public void Advance(TimeSpan time)
		{
			lock (Sync)
			{
				shift += time;
				Tick();
			}
		}

		/// <summary>A waiting race starts now (goes Live).</summary>
		public void StartRace(long eventId)
		{
			lock (Sync)
			{
				var race = GetRace(eventId);
				if (race.StatusAt(Now) == RaceStatus.Waiting)
					race.Start = Now;
			}
		}

		/// <summary>The race finishes now; its result settles the bets on it.</summary>
		public void FinishRace(long eventId)
		{
			lock (Sync)
			{
				var race = GetRace(eventId);
				var now = Now;
				if (race.Start > now)
					race.Start = now;
				if (race.Finish > now)
					race.End = now;
				Tick();
			}
		}

		public RaceStatus StatusOf(long eventId)
		{
			lock (Sync)
				return GetRace(eventId).StatusAt(Now);
		}

		private Race GetRace(long eventId)
		{
			Tick();
			return Races.TryGetValue(eventId, out var race) ? race : throw new ArgumentException("No race " + eventId);
		}
		#endregion

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task Listen()
		{
			while (!stopping.IsCancellationRequested)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					if (stopping.IsCancellationRequested || !listener.IsListening)
						return;
					continue;
				}
				_ = Task.Run(() => context.Request.IsWebSocketRequest ? LiveOdds(context) : Serve(context));
			}
		}

		private async Task Serve(HttpListenerContext context)
		{
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = await reader.ReadToEndAsync();
			var path = context.Request.Url.AbsolutePath.Trim('/');
			var command = path.StartsWith("rest/") ? path.Substring(5) : null;
			if (command != null && command.StartsWith("racecoursecontexts/"))
				command = "racecoursecontexts/";
			JsonObject answer = null;
			// An asset bundle: a few bytes naming it (the stand-in's engine makes a blank bundle of any bytes).
			var bundle = path.EndsWith(".unity3d");
			// The game's pictures (racecourse icons and the like): art that is missing here, a blank picture each.
			var picture = path.EndsWith(".png");
			if (picture)
			{
				lock (Sync)
					PictureDownloads.Add(path);
				answer = new JsonObject();
			}
			if (bundle)
			{
				lock (Sync)
					BundleDownloads.Add(path);
				answer = new JsonObject();
			}
			if (command != null && routes.TryGetValue(command, out var handler))
			{
				JsonObject request = null;
				try
				{
					request = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject;
				}
				catch (JsonException)
				{
				}
				lock (Sync)
				{
					try
					{
						Tick();
						answer = Maintenance ? Status("MAINTENANCE", "The server is under maintenance") : handler(request ?? new JsonObject());
					}
					catch (Fail fail)
					{
						answer = Status(fail.Code, fail.Message);
						if (fail.Result.HasValue)
							answer["data"] = fail.Result.Value;
					}
					catch (Exception exception)
					{
						Console.Error.WriteLine("GameServer failed on '" + command + "': " + exception);
						answer = Status("ERROR", exception.Message);
					}
				}
			}
			var bytes = picture ? BlankPicture : Encoding.UTF8.GetBytes(bundle ? path : answer != null ? answer.ToJsonString() : "{\"status\":\"NOT_FOUND\"}");
			try
			{
				context.Response.StatusCode = answer != null ? 200 : 404;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception) when (stopping.IsCancellationRequested)
			{
			}
		}

		#region Races
		/// <summary>Creates the races of each template up to the horizon and settles the races whose result is known: from Live on, as the
		/// game reads a Live race (its bets closable, its result viewable).</summary>
		private void Tick()
		{
			var now = Now;
			for (int i = 0; i < Data.Races.Count; i++)
			{
				var first = Origin.AddMinutes(Data.Races[i].OffsetMinutes);
				var from = Math.Max(0L, (long)Math.Floor((now - first).TotalMinutes / Data.CycleMinutes) - 1);
				for (long k = from; first.AddMinutes(k * Data.CycleMinutes) <= now.AddMinutes(Data.HorizonMinutes); k++)
				{
					var id = (k + 1) * 1000 + i;
					if (!Races.ContainsKey(id))
						Races[id] = NewRace(id, Data.Races[i], first.AddMinutes(k * Data.CycleMinutes));
				}
			}
			foreach (var race in Races.Values.Where(r => !r.Settled && r.StatusAt(now) is RaceStatus.Live or RaceStatus.Finished).ToList())
			{
				race.Settled = true;
				var bets = Bets.Where(b => b.EventId == race.Id && b.Status == BetStatus.Waiting).ToList();
				bets.ForEach(b => Settle(b, race));
				if (race.Data.Jackpot > 0)
				{
					var winners = bets.Where(b => b.Status == BetStatus.Won).Select(b => Players[b.DeviceId]).Distinct().ToList();
					race.JackpotPayoff = winners.Count > 0 ? race.Data.Jackpot / winners.Count : 0;
					race.JackpotWinners = winners.Select(p => p.UserId).ToList();
					lastJackpotEventId = race.Id;
				}
			}
		}

		/// <summary>The finishing order is drawn from the odds (a runner's chance is den/(num+den)) with the data file's seed.</summary>
		private Race NewRace(long id, RaceData data, DateTime start)
		{
			var race = new Race { Id = id, Data = data, Start = start, OddsWalk = new Random(Data.Seed + (int)id) };
			race.Course = Data.Courses.FirstOrDefault(c => c.Name == data.Course && c.Sport == data.Sport) ?? Data.Courses.First(c => c.Name == data.Course);
			foreach (var runner in data.Runners)
			{
				var odds = runner.Odds.Split('/');
				int num = int.Parse(odds[0], CultureInfo.InvariantCulture), den = int.Parse(odds[1], CultureInfo.InvariantCulture);
				race.Runners.Add(new Runner { Id = id * 100 + race.Runners.Count + 1, Number = race.Runners.Count + 1, Data = runner, StartNum = num, StartDen = den, Num = num, Den = den });
			}
			var random = new Random(Data.Seed * 7919 + (int)id);
			var left = race.Runners.ToList();
			for (int place = 1; left.Count > 0; place++)
			{
				var x = random.NextDouble() * left.Sum(Chance);
				var pick = left.Last();
				foreach (var runner in left)
				{
					if ((x -= Chance(runner)) <= 0)
					{
						pick = runner;
						break;
					}
				}
				pick.Place = place;
				left.Remove(pick);
			}
			return race;
		}

		private static double Chance(Runner runner)
		{
			return runner.StartDen / (double)(runner.StartNum + runner.StartDen);
		}

		/// <summary>A bet wins when its runner finishes within the win places for the field size.</summary>
		private void Settle(Bet bet, Race race)
		{
			var player = Players[bet.DeviceId];
			var won = race.Runners.First(r => r.Id == bet.ParticipantId).Place <= Count(WinPlaceCounts, race.Runners.Count);
			bet.Status = won ? BetStatus.Won : BetStatus.Lost;
			player.BetCount++;
			if (won)
				player.WinCount++;
			else
				player.MoneyBox += bet.Stake * Data.MoneyBoxPercent / 100;
			player.Revision++;
		}

		private static int Count(int[][] table, int runners)
		{
			return table.Where(e => e[0] <= runners).Select(e => e[1]).LastOrDefault();
		}

		private int MaxBets(BetType type, int runners)
		{
			return type == BetType.Lobby ? Count(BetCounts, runners) : runners >= 2 ? 1 : 0;
		}

		/// <summary>What the client shows as the estimated win: place odds (win odds / 5) from 5 runners on, stake back included.</summary>
		private static double PlaceWin(Bet bet, int runners, int multiplier)
		{
			var den = runners < 5 ? bet.Den : bet.Den * 5;
			return bet.Num <= 0 || den <= 0 ? 0 : (bet.Num / (double)den + 1) * bet.Stake * multiplier;
		}

		/// <summary>Races the lobby lists: from KeepFinishedMinutes ago to HorizonMinutes ahead, and every race the player has an open bet on.</summary>
		private IEnumerable<Race> Visible(Player player)
		{
			var now = Now;
			var open = new HashSet<long>(OpenBets(player).Select(b => b.EventId));
			return Races.Values.Where(r => open.Contains(r.Id) || (r.Start <= now.AddMinutes(Data.HorizonMinutes) && r.Finish >= now.AddMinutes(-Data.KeepFinishedMinutes)));
		}

		private IEnumerable<Race> Upcoming()
		{
			var now = Now;
			return Races.Values.Where(r => r.StatusAt(now) == RaceStatus.Waiting && r.Start <= now.AddMinutes(Data.HorizonMinutes)).OrderBy(r => r.Start);
		}

		private IEnumerable<Bet> OpenBets(Player player)
		{
			return Bets.Where(b => b.DeviceId == player.DeviceId && b.Status != BetStatus.Closed);
		}

		private bool InPlay(Race race)
		{
			var status = race.StatusAt(Now);
			return status == RaceStatus.Live || (status == RaceStatus.Finished && (Now - race.Finish).TotalSeconds < Data.InPlayExpiringSeconds);
		}

		private LevelData LevelOf(int level)
		{
			return Data.Levels.LastOrDefault(l => l.Level <= level) ?? new LevelData { Level = level };
		}

		/// <summary>Experience is the player's running total; a level is reached at its table experience and pays its level bonus.</summary>
		private void AddExperience(Player player, long experience)
		{
			player.Experience += experience;
			for (var next = Data.Levels.FirstOrDefault(l => l.Level == player.Level + 1); next != null && player.Experience >= next.Experience; next = Data.Levels.FirstOrDefault(l => l.Level == player.Level + 1))
			{
				player.Level = next.Level;
				player.Coins += next.LevelBonus;
			}
		}
		#endregion

		#region JSON
		private static string Date(DateTime time)
		{
			return time == DateTime.MinValue ? "00010101" : time.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}

		private static string Time(DateTime time, string format)
		{
			return time.ToString(format, CultureInfo.InvariantCulture);
		}

		private static JsonObject Status(string code, string message = null)
		{
			var answer = new JsonObject { ["status"] = code };
			if (message != null)
				answer["errorMessage"] = message;
			return answer;
		}

		private static JsonObject Ok()
		{
			return Status("SUCCESS");
		}

		private static JsonArray Array(IEnumerable<JsonNode> items)
		{
			return new JsonArray(items.ToArray());
		}

		private static string Text(JsonNode node)
		{
			return node == null ? null : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}

		private static long Long(JsonNode node)
		{
			return node == null ? 0 : node.GetValueKind() == JsonValueKind.Number ? (long)node.GetValue<double>() : long.TryParse(Text(node), out var value) ? value : 0;
		}

		private static JsonObject Key(Race race)
		{
			return new JsonObject { ["provider"] = 1, ["eventType"] = race.Sport, ["itemID"] = race.Id };
		}

		private JsonObject RaceJson(Race race, bool details = false)
		{
			var status = race.StatusAt(Now);
			var favourite = race.Runners.OrderBy(r => r.Num / (double)r.Den).First();
			var answer = new JsonObject
			{
				["itemID"] = Key(race), ["raceCourse"] = race.Course.Name, ["country"] = race.Course.Country, ["eventSubType"] = race.Data.RaceType,
				["groundType"] = race.Data.Ground, ["weather"] = race.Data.Weather, ["status"] = (int)status, ["distance"] = race.Data.Distance,
				["raceDate"] = Date(race.Start), ["raceTime"] = Time(race.Start, "HHmm"), ["finishDate"] = Date(race.Finish), ["finishTime"] = Time(race.Finish, "HHmmss"),
				["highlighted"] = race.Data.Highlighted, ["participantsCount"] = race.Runners.Count, ["preview"] = true,
				["favoriteName"] = favourite.Data.Name, ["favoriteColor"] = favourite.Data.Color
			};
			if (race.Data.Broadcast != null)
				answer["broadcastCode"] = race.Data.Broadcast;
			if (race.Data.Jackpot > 0)
				answer["jackpotData"] = new JsonObject { ["totalAmount"] = race.Data.Jackpot, ["payoff"] = race.JackpotPayoff, ["minLevelToBet"] = race.Data.MinLevelToBet };
			if (details)
			{
				answer["participants"] = Array(race.Runners.Select(r => new JsonObject
				{
					["participantID"] = r.Id, ["status"] = 1, ["number"] = r.Number, ["name"] = r.Data.Name, ["startNum"] = r.StartNum, ["startDenum"] = r.StartDen,
					["endNum"] = r.Num, ["endDenum"] = r.Den, ["place"] = status is RaceStatus.Live or RaceStatus.Finished ? r.Place : 0, ["comment"] = true, ["color"] = r.Data.Color,
					["participantName"] = r.Data.Jockey, ["silkPattern"] = r.Data.Silk, ["participantColor"] = r.Data.Shirt, ["capColor"] = r.Data.Cap
				}));
			}
			return answer;
		}

		private JsonArray RacesJson(IEnumerable<long> ids)
		{
			return Array(ids.Where(Races.ContainsKey).Select(id => RaceJson(Races[id])));
		}

		private static JsonObject BetJson(Bet bet)
		{
			return new JsonObject
			{
				["betID"] = bet.Id, ["betType"] = (int)bet.Type, ["betStatus"] = (int)bet.Status, ["stake"] = bet.Stake, ["numerator"] = bet.Num,
				["denumerator"] = bet.Den, ["winMultiplier"] = bet.Multiplier, ["participantID"] = bet.ParticipantId,
				["eventID"] = new JsonObject { ["provider"] = 1, ["eventType"] = bet.Sport, ["itemID"] = bet.EventId }
			};
		}

		private JsonArray BetsJson(Player player, Func<Bet, bool> filter)
		{
			return Array(OpenBets(player).Where(filter).Select(BetJson));
		}

		private static JsonObject PlayerJson(Player player)
		{
			return new JsonObject
			{
				["customerID"] = player.CustomerId, ["name"] = player.Name, ["coins"] = player.Coins, ["level"] = player.Level, ["experience"] = player.Experience,
				["bonusDate"] = Date(player.BonusTime), ["bonusTime"] = Time(player.BonusTime, "HHmmss"),
				["dailyDealEndDate"] = Date(player.DealEnd), ["dailyDealEndTime"] = Time(player.DealEnd, "HHmmss")
			};
		}

		/// <summary>The keys every race answer carries: the API version and the settings revision the client compares with its constants.</summary>
		private JsonObject Versioned()
		{
			return new JsonObject { ["status"] = "SUCCESS", ["apiVersion"] = ApiVersion, ["settingsRevisionTimestamp"] = SettingsRevision };
		}

		/// <summary>The client's MiscData, read from the root of the race answers.</summary>
		private void AddMisc(JsonObject answer, Player player)
		{
			var now = Now;
			answer["serverDate"] = Date(now);
			answer["serverTime"] = Time(now, "HHmmssfff");
			answer["welcomeBonus"] = player.WelcomeTaken ? 0 : Data.WelcomeBonus;
			answer["socialLoginBonus"] = player.SocialTaken || string.IsNullOrEmpty(player.SocialId) ? 0 : Data.SocialLoginBonus;
			answer["likeBonus"] = player.LikeTaken ? 0 : Data.LikeBonus;
			if (Races.TryGetValue(lastJackpotEventId, out var jackpot))
				answer["lastJackpotEvent"] = Key(jackpot);
			// Popular: the waiting races with the most bets of all players, five a sport.
			var popular = Bets.Where(b => Races[b.EventId].StatusAt(now) == RaceStatus.Waiting).GroupBy(b => b.EventId).OrderByDescending(g => g.Count()).Select(g => Races[g.Key]);
			answer["popularEvents"] = Array(popular.GroupBy(r => r.Sport).Select(g => new JsonObject { ["type"] = g.Key, ["events"] = Array(g.Take(5).Select(Key)) }));
		}
		#endregion
	}
}
