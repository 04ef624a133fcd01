/*
 * Routes record lookups to the right data table by sport event type. InitMap registers, for each
 * record info type, which table serves each of the four race kinds, plus delegate-based access to
 * bingo cards. The GetRecord overloads turn a key into its CompositeIdHash and event type, pass
 * them to the base lookup, and return null for a null key. Bingo cards are created through the
 * injection binder and cached per id, so repeated lookups return the same instance.
 */
using strange.extensions.injector.api;
using System.Collections.Generic;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class TablesManager : TablesManagerBase<TablesManager>, IHPTablesManager
	{
		[Inject]
		public IInjectionBinder InjectionBinder { get; private set; }

		/// <summary>
		/// Cache of injected bingo card objects keyed by card id, shared by GetBingoCard and
		/// GetBingoCards; entries are only added here, never removed.
		/// </summary>
		private Dictionary<long, IBingoCard> bingoCardHelpers = new Dictionary<long, IBingoCard>();

		protected override void InitMap()
		{
			// IRaceInfo
			AddMapping<IRaceInfo, HorseRaceTable>(SportEventType.HorseRacing);
			AddMapping<IRaceInfo, DogRaceTable>(SportEventType.Greyhounds);
			AddMapping<IRaceInfo, TrottingRaceTable>(SportEventType.Trotting);
			AddMapping<IRaceInfo, JumpsRaceTable>(SportEventType.Jumping);

			// ICompetitorInfo
			AddMapping<ICompetitorInfo, HorseCompetitorTable>(SportEventType.HorseRacing);
			AddMapping<ICompetitorInfo, DogCompetitorTable>(SportEventType.Greyhounds);
			AddMapping<ICompetitorInfo, TrottingCompetitorTable>(SportEventType.Trotting);
			AddMapping<ICompetitorInfo, JumpsCompetitorTable>(SportEventType.Jumping);

			// CompetitorColorationRecord.Info
			AddMapping<CompetitorColorationRecord.Info, HorseColorationTable>(SportEventType.HorseRacing);
			AddMapping<CompetitorColorationRecord.Info, DogColorationTable>(SportEventType.Greyhounds);
			AddMapping<CompetitorColorationRecord.Info, TrottingHorseColorationTable>(SportEventType.Trotting);
			AddMapping<CompetitorColorationRecord.Info, JumpsHorseColorationTable>(SportEventType.Jumping);

			// HorseCompetitorRecord.Info
			AddMapping<HorseCompetitorRecord.Info, HorseCompetitorTable>(SportEventType.HorseRacing);
			AddMapping<HorseCompetitorRecord.Info, TrottingCompetitorTable>(SportEventType.Trotting);
			AddMapping<HorseCompetitorRecord.Info, JumpsCompetitorTable>(SportEventType.Jumping);

			// JockeyShirtRecord.Info
			AddMapping<JockeyShirtRecord.Info, JockeyShirtTable>(SportEventType.HorseRacing);
			AddMapping<JockeyShirtRecord.Info, TrottingJockeyShirtTable>(SportEventType.Trotting);
			AddMapping<JockeyShirtRecord.Info, TrottingJockeyShirtTable>(SportEventType.Jumping);

			// Other
			AddMapping<IBingoCard>(GetBingoCard, GetBingoCards);
		}

		public TInfo GetRecord<TInfo>(ISportEventKey sportEventKey) where TInfo : class
		{
			return sportEventKey == null ? null : GetRecord<TInfo>(sportEventKey.CompositeIdHash, sportEventKey.EventType);
		}

		public TInfo GetRecord<TInfo>(ISportEventItemKey sportEventItemKey) where TInfo : class
		{
			// For a SportEventItemKey, CompositeIdHash goes through the overridden hash, so the
			// item id is part of the lookup id.
			return sportEventItemKey == null ? null : GetRecord<TInfo>(((ISportEventKey)sportEventItemKey).CompositeIdHash, ((ISportEventKey)sportEventItemKey).EventType);
		}

		public TInfo GetRecord<TTable, TInfo>(ISportEventItemKey sportEventItemKey) where TTable : BaseTable where TInfo : class
		{
			if (sportEventItemKey == null)
			{
				return null;
			}

			return GetRecord<TTable, TInfo>(((ISportEventKey)sportEventItemKey).CompositeIdHash);
		}

		private IBingoCard GetBingoCard(long id)
		{
			BingoCardRecord.Info info = GetRecord<BingoCardTable, BingoCardRecord.Info>(id);
			// No table record means no card object is created or cached.
			if (info == null)
			{
				return null;
			}

			IBingoCard bingoCard;
			if (!bingoCardHelpers.TryGetValue(id, out bingoCard))
			{
				bingoCard = InjectionBinder.GetInstance<IBingoCard>();
				bingoCardHelpers.Add(id, bingoCard);
				// SetBingoCard runs once, only when the card is first created.
				bingoCard.SetBingoCard(id);
			}
			return bingoCard;
		}

		private IEnumerable<object> GetBingoCards()
		{
			IEnumerable<BingoCardRecord.Info> bingoCards = GetRecords<BingoCardRecord.Info>();
			if (bingoCards == null)
			{
				return null;
			}

			List<object> cards = new List<object>();
			foreach (BingoCardRecord.Info bingoCard in bingoCards)
			{
				IBingoCard card;
				if (!bingoCardHelpers.TryGetValue(bingoCard.Id, out card))
				{
					card = InjectionBinder.GetInstance<IBingoCard>();
					bingoCardHelpers.Add(bingoCard.Id, card);
					card.SetBingoCard(bingoCard.Id);
				}
				// Cards come back in table record order.
				cards.Add(card);
			}

			return cards;
		}
	}
}
