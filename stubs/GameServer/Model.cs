// Stand-in for the game server's state: the data file (races.json) and the in-memory players, races, runners and bets.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public enum RaceStatus
	{
		Waiting = 1,
		/// <summary>A live-odds race while it runs: its odds still move.</summary>
		Started = 2,
		Live = 3,
		Finished = 4,
		/// <summary>A race before its start whose odds are not out yet.</summary>
		NoOdds = 6
	}

	public enum BetStatus
	{
		Waiting = 1,
		Won = 2,
		Lost = 3,
		Cancelled = 4,
		Closed = 5
	}

	public enum BetType
	{
		Lobby = 1,
		Bingo = 2,
		AroundTheWorld = 3
	}

	/// <summary>
	/// races.json: settings, player levels, coin packs, racecourses and race templates. Each template repeats every
	/// CycleMinutes from the server start plus its OffsetMinutes.
	/// </summary>
	public class GameData
	{
		public int Seed = 7, CycleMinutes = 32, HorizonMinutes = 90, KeepFinishedMinutes = 30, InPlayExpiringSeconds = 480;
		public long StartCoins = 10000, WelcomeBonus = 1000, SocialLoginBonus = 500, LikeBonus = 250;
		public int BonusIntervalMinutes = 1440, BingoMultiplier = 2, RodWinMultiplier = 2, BingoCards = 3, MoneyBoxPercent = 10, AwFreeReplaces = 1;
		public string MoneyBoxSku, AppVersion, SupportMail;
		public DealData Deal = new DealData();
		/// <summary>Live commentary streams by broadcast code (a race names its code).</summary>
		public Dictionary<string, string> Broadcasts = new Dictionary<string, string>();
		public List<LevelData> Levels = new List<LevelData>();
		public List<CoinPackData> CoinPacks = new List<CoinPackData>();
		public List<CourseData> Courses = new List<CourseData>();
		public List<RaceData> Races = new List<RaceData>();
	}

	public class DealData
	{
		public string Pack = "-1";
		public int Multiplier = 2, DurationMinutes = 60;
	}

	public class LevelData
	{
		public int Level;
		public long Experience, DailyBonus, LevelBonus;
		public long[] StakeOptions = new long[0];
	}

	public class CoinPackData
	{
		public string Id, Sku;
		public int Coins, AddedPercent, Description;
	}

	public class CourseData
	{
		public string Name, Country, Scene;
		public int Sport = -1;
	}

	public class RaceData
	{
		public int Sport, OffsetMinutes, DurationSeconds = 90, Distance, RaceType = 1, Ground = 1, Weather = 1, MinLevelToBet = 1;
		public string Course, Broadcast;
		public bool Highlighted, LiveOdds, NoOdds;
		public long Jackpot;
		public List<RunnerData> Runners = new List<RunnerData>();
	}

	public class RunnerData
	{
		public string Name, Odds, Jockey;
		public int Silk, Shirt, Color, Cap;
	}

	public class Runner
	{
		public long Id;
		public int Number, Place, StartNum, StartDen, Num, Den;
		public RunnerData Data;
	}

	public class Race
	{
		public long Id;
		public RaceData Data;
		public CourseData Course;
		public DateTime Start;
		public DateTime? End;
		public List<Runner> Runners = new List<Runner>();
		public bool Settled;
		public long JackpotPayoff;
		public List<string> JackpotWinners = new List<string>();
		public Random OddsWalk;

		public int Sport => Data.Sport;

		public DateTime Finish => End ?? Start.AddSeconds(Data.DurationSeconds);

		public RaceStatus StatusAt(DateTime now)
		{
			return now >= Finish ? RaceStatus.Finished : now >= Start ? (Data.LiveOdds ? RaceStatus.Started : RaceStatus.Live) : Data.NoOdds ? RaceStatus.NoOdds : RaceStatus.Waiting;
		}
	}

	public class Bet
	{
		public string Id, DeviceId;
		public long EventId, ParticipantId, Stake;
		public int Sport, Num, Den, Multiplier = 1;
		public BetType Type;
		public BetStatus Status = BetStatus.Waiting;
	}

	public class Player
	{
		public string DeviceId, CustomerId, Token, SocialId, Name, PushToken, LiveToken;
		public int Level = 1, BetCount, WinCount, BingoWins;
		public long Coins, Experience, MoneyBox;
		public DateTime BonusTime = new DateTime(2000, 1, 1), DealEnd = DateTime.MinValue, DealDay = DateTime.MinValue;
		public bool WelcomeTaken, SocialTaken, LikeTaken;
		/// <summary>Bingo cards: nine event ids each.</summary>
		public List<long[]> Cards = new List<long[]>();
		/// <summary>Around the World: the stage's races, the races of each finished stage, winnings and best game.</summary>
		public int Stage = 1, FreeReplaces, AwBestStage;
		public List<long> StageEvents = new List<long>();
		public List<List<long>> History = new List<List<long>>();
		public long AwTotalWin, AwBestScore;
		public DateTime GameStart = DateTime.MinValue, StageStart = DateTime.MinValue;
		/// <summary>Raised on every change; the client's player/bets/AW revision checks read it.</summary>
		public long Revision = 1;

		public string UserId => string.IsNullOrEmpty(SocialId) ? CustomerId : SocialId;
	}
}
