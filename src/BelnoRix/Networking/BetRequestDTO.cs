/*
 * Request bodies for placing bets. BetRequestDTO turns BetRequestData.BetData items into BetDTO
 * entries under one event key and bet type, taking user identity from its base class.
 * BingoBetRequestDTO adds a position, and InPlayRndBetRequestDTO sends a single stake for an event
 * without listing competitors.
 */
using System.Collections.Generic;

namespace BelnoRix.Networking
{
	public class BetRequestDTO : UserIdentificatorDTO
	{
		public class BetDTO
		{
			private SportEventItemKey key = new SportEventItemKey();

			public BetDTO()
			{
			}

			/// <summary>
			/// A null competitor key leaves participantID and the key's item ID at -1.
			/// </summary>
			public BetDTO(ISportEventItemKey competitorKey, int numerator, int denominator, long stake)
			{
				key.UpdateEventKey(competitorKey);
				key.UpdateItemId(competitorKey != null ? competitorKey.ItemId : -1);
				this.participantID = competitorKey != null ? competitorKey.ItemId : -1;
				this.numerator = numerator;
				this.stake = stake;
				this.denumerator = denominator;
			}

			public ISportEventItemKey CompetitorKey { get { return key; } }
			
			public long participantID { get; set; } // competitor ItemId
			public int numerator { get; set; }
			public int denumerator { get; set; }
			public long stake { get; set; }

			/// <summary>
			/// id mirrors participantID and has no setter.
			/// </summary>
			public long id { get { return participantID; } }
		}

		public List<BetDTO> bets;
		public SportEventKeyDTO eventID;
		public BetType betType; // BetType

		/// <summary>
		/// Parameterless form: with a null event key and no bets, eventID has zero fields and bets
		/// is an empty list.
		/// </summary>
		public BetRequestDTO()
			:this(null, BetType.Undefined, null, null)
		{
		}

		public BetRequestDTO(ISportEventKey eventKey, BetType betType, IEnumerable<BetRequestData.BetData> bets, MobileServiceUser user) 
			: base(user)
		{
			this.eventID = new SportEventKeyDTO(eventKey);
			this.betType = betType;
			this.bets = new List<BetDTO>();
			// Null bets give an empty list rather than null; otherwise the input order is kept.
			if (bets != null)
			{
				foreach (var bet in bets)
				{
					this.bets.Add(new BetDTO(bet.CompetitorKey, bet.Numerator, bet.Denominator, bet.Stake));
				}
			}
		}
	}

	public class BingoBetRequestDTO : BetRequestDTO
	{
		public long position { get; set; } // event index

		/// <summary>
		/// The chained constructor already stores -1, and position is set to -1 again here.
		/// </summary>
		public BingoBetRequestDTO()
			: this(null, -1, BetType.Undefined, null, null)
		{
			this.position = -1;
		}

		public BingoBetRequestDTO(ISportEventKey eventKey, long eventIndex, BetType betType, IEnumerable<BetRequestData.BetData> bets, MobileServiceUser user) 
			: base(eventKey, betType, bets, user)
		{
			this.position = eventIndex;
		}
	}

	public class InPlayRndBetRequestDTO : UserIdentificatorDTO
	{
		public SportEventKeyDTO eventID;
		public BetType betType;
		public long stake;

		/// <summary>
		/// Defaults to a zero stake and an event key DTO with zero fields.
		/// </summary>
		public InPlayRndBetRequestDTO()
			: this(null, BetType.Undefined, 0, null)
		{
		}

		public InPlayRndBetRequestDTO(ISportEventKey eventKey, BetType betType, long stake, MobileServiceUser user) 
			: base(user)
		{
			this.eventID = new SportEventKeyDTO(eventKey);
			this.betType = betType;
			this.stake = stake;
		}
	}
}
