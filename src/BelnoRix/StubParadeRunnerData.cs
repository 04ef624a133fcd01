/*
 * Provides two IParadRunnerInfoData implementations for the parade runner panel.
 * StubRightParadRunnerInfoData holds the values given to its constructor and has setters for odds,
 * runner info, bet type and bet win, so a caller can fill those in later;
 * ParadeRunnerInfoController builds one for each runner it shows. StubWrongParadRunnerInfoData
 * returns constant placeholder values, and only its RunnerInfo stores anything.
 */
using BelnoRix;

namespace BelnoRix
{
	namespace Gui
	{
		public class StubRightParadRunnerInfoData : IParadRunnerInfoData
		{
			private readonly long horseColorationId;
			private readonly string horseName;
			private readonly int horseNumber;
			/// <summary>
			/// Not readonly, because the controller replaces the competitor's odds with the odds
			/// from a matching bet record.
			/// </summary>
			private string odds;
			private readonly string jockeyName;

			private readonly BelnoRix.ISportEventItemKey competitorKey;

			private string betWin;

			private string runnerInfo;

			private BelnoRix.BetType betType = BelnoRix.BetType.Undefined;

			/// <summary>
			/// The coloration id and number default to 1. A null or empty name, odds or jockey
			/// leaves the field null, so passing "" for horseName makes HorseName return null.
			/// </summary>
			public StubRightParadRunnerInfoData(long horseColorationId = 1 , string horseName = null, int horseNumber = 1,
				string odds = null, string jockeyName = null, BelnoRix.ISportEventItemKey competitorKey = null,
				BelnoRix.BetType betType = BelnoRix.BetType.Undefined)
			{
				this.horseColorationId = horseColorationId;
				this.horseNumber = horseNumber;
				this.competitorKey = competitorKey;
				this.betType = betType;

				if (!string.IsNullOrEmpty(horseName))
				{
					this.horseName = horseName;
				}

				if (!string.IsNullOrEmpty(odds))
				{
					this.odds = odds;
				}

				if (!string.IsNullOrEmpty(jockeyName))
				{
					this.jockeyName = jockeyName;
				}
			}

			public long HorseColorationId
			{
				get { return horseColorationId; }
			}

			public string HorseName
			{
				get { return horseName; }
			}

			public int HorseNumber
			{
				get { return horseNumber; }
			}

			public string Odds
			{
				get { return odds; }
				set { odds = value; }
			}

			public string JockeyName
			{
				get { return jockeyName; }
			}

			public BelnoRix.ISportEventItemKey CompetitorKey
			{
				get { return this.competitorKey; }
			}

			public string RunnerInfo
			{
				get { return runnerInfo; }
				set { runnerInfo = value; }
			}

			public BelnoRix.BetType BetType
			{
				get { return this.betType; }
				set { this.betType = value; }
			}

			public string BetWin
			{
				get { return this.betWin; }
				set { this.betWin = value; }
			}
		}

		/// <summary>
		/// Returns -1 for the coloration id, 0 for the number, empty strings, a null key and an
		/// Undefined bet type.
		/// </summary>
		public class StubWrongParadRunnerInfoData : IParadRunnerInfoData
		{
			public StubWrongParadRunnerInfoData()
			{
			}

			public long HorseColorationId
			{
				get { return -1; }
			}

			public string HorseName
			{
				get { return string.Empty; }
			}

			public int HorseNumber
			{
				get { return 0; }
			}

			public string Odds
			{
				get { return string.Empty; }
			}

			public string JockeyName
			{
				get { return string.Empty; }
			}

			public BelnoRix.ISportEventItemKey CompetitorKey
			{
				get { return null; }
			}

			/// <summary>
			/// The only member of this class that stores a value.
			/// </summary>
			public string RunnerInfo { get; set; }

			/// <summary>
			/// Returns null, unlike the other text members, which return empty strings.
			/// </summary>
			public string BetWin
			{
				get { return null; }
			}

			public BelnoRix.BetType BetType
			{
				get { return BelnoRix.BetType.Undefined; }
			}
		}
	}
}
