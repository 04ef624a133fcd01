/*
 * Client-side description of a bet placement before it becomes a DTO. BetRequestData holds an
 * event key, a bet type and a creation time, and collects immutable BetData entries through
 * AddBetData in call order. BingoBetRequestData adds an event index; InPlayRndBetRequestData
 * carries one stake instead of per-competitor bets.
 */
using System;
using System.Collections.Generic;

namespace BelnoRix.Networking
{
	public class BetRequestData
	{
		public class BetData
		{
			public BetData(ISportEventItemKey competitorKey, int numerator, int denominator, long stake)
			{
				CompetitorKey = competitorKey;
				Numerator = numerator;
				Denominator = denominator;
				Stake = stake;
			}

			public ISportEventItemKey CompetitorKey { get; private set; }
			public int Numerator { get; private set; }
			public int Denominator { get; private set; }
			public long Stake { get; private set; }
		}

		private List<BetData> betDataList = new List<BetData>();

		public BetRequestData(ISportEventKey eventKey, BetType betType)
		{
			this.betDataList = new List<BetData>();
			this.EventKey = eventKey;
			this.BetType = betType;
			// CreateTime is the UTC time of construction, not of sending.
			this.CreateTime = DateTime.UtcNow;
		}


		/// <summary>
		/// Returns the internal list itself, typed as IEnumerable, so it reflects later AddBetData
		/// calls.
		/// </summary>
		public IEnumerable<BetData> BetDataItems { get { return betDataList; } }

		public ISportEventKey EventKey { get; private set; }

		public BetType BetType { get; private set; }

		public DateTime CreateTime { get; private set; }

		/// <summary>
		/// Values are stored exactly as given, with no checks on the key, the odds or the stake.
		/// </summary>
		public void AddBetData(ISportEventItemKey competitorKey, int numerator, int denominator, long stake)
		{
			betDataList.Add(new BetData(competitorKey, numerator, denominator, stake));
		}

	}

	public class BingoBetRequestData : BetRequestData
	{
		public BingoBetRequestData(ISportEventKey eventKey, long eventIndex, BetType betType)
			: base(eventKey, betType)
		{
			EventIndex = eventIndex;
		}

		/// <summary>
		/// Unlike the other properties, EventIndex can be changed after construction.
		/// </summary>
		public long EventIndex { get; set; }
	}

	public class InPlayRndBetRequestData
	{
		public InPlayRndBetRequestData(ISportEventKey eventKey, BetType betType, long stake)
		{
			this.EventKey = eventKey;
			this.BetType = betType;
			this.Stake = stake;
			this.CreateTime = DateTime.UtcNow;
		}

		public ISportEventKey EventKey { get; private set; }

		public BetType BetType { get; private set; }

		public DateTime CreateTime { get; private set; }

		public long Stake { get; private set; }
	}

}
