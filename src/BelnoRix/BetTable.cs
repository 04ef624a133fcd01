/*
 * BetRecord stores one bet (key, race key, bet type, stake, odds fractions, multiplier, status id,
 * competitor key) and exposes it read-only through its nested Info, while BetTable merges loaded
 * bets into its record set. Loading reads every value into locals and assigns them only in the
 * handler passed to AddTrSuccessHandler, and only when all reads succeeded. The status enum is
 * never stored on its own: the private BetStatusId setter derives it from the numeric id. BetTable
 * also remembers bets closed through CloseBets and sets them back to Closed when a merge within
 * 300 seconds returns them still closable.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	/// <summary>
	/// Ставка
	/// </summary>
	public sealed class BetRecord : BaseNamedRecord<BetRecord, BetRecord.Info>, IDataSerializable, IGuiDebug, IReadDataSerializable
	{
		/// <summary>
		/// Read-only view of a bet; each property reads the owning record's current field, so the
		/// values change whenever the record is updated or loaded.
		/// </summary>
		public class Info : BaseNamedRecord<BetRecord, Info>.Info
		{
			public string Key
			{
				get { return record.key; }
			}

			public ISportEventKey EventKey
			{
				get { return record.eventKey; }
			}

			public SportEventType SportEventType
			{
				// Undefined when the bet has no race key; BetTable's default merge discards bets
				// in this state.
				get { return record.eventKey != null ? record.eventKey.EventType : SportEventType.Undefined; }
			}

			public BetType BetType
			{
				get { return record.betType; }
			}

			public long Amount
			{
				get { return record.amount; }
			}

			public int BetStatusId
			{
				get { return record.BetStatusId; }
			}

			public ISportEventItemKey CompetitorKey
			{
				get { return record.competitorKey; }
			}

			public int WinNumerator
			{
				get { return record.winNumerator; }
			}

			public int WinDenominator
			{
				get { return record.winDenominator; }
			}

			public int PlaceNumerator
			{
				get { return record.placeNumerator; }
			}

			public int PlaceDenominator
			{
				get { return record.placeDenominator; }
			}

			public int WinMultiplier
			{
				get { return record.winMultiplier; }
			}

			public BetStatus BetStatus
			{
				// Derived from BetStatusId, so a stored number outside the BetStatus enum reads as
				// Undefined.
				get { return record.Status; }
			}

			public bool IsClosable
			{
				get { return record.IsClosable; }
			}

			public bool IsPlacedOnRace(ISportEventKey sportEventKey)
			{
				// Compares with the race key's Equals, so a bet with no race key never matches.
				return record.eventKey != null && record.eventKey.Equals(sportEventKey);
			}

			public bool IsPlacedOnRace(ISportEventKey sportEventKey, BetType betType)
			{
				// Matches only when the bet type is exactly betType; an Undefined argument matches
				// only bets whose type is also Undefined.
				return record.betType == betType && IsPlacedOnRace(sportEventKey);
			}

			public Info(BetRecord record) : base(record)
			{
			}
		}

		/// <summary>
		/// Идентификатор записи для сохранения данных
		/// </summary>
		private const string SerializationName = "BetRecord";

		////////////////////////////////////////////////////////////////
		/// Поля величин, представляемых в префабе Bet (Prefabs/Race/PostRace/Bet)
		////////////////////////////////////////////////////////////////

		#region Поля величин, представляемых в префабе Bet

		// ID ставки
		private const string KeyName = "betID";

		// ID соревнования
		private const string EventKeyName = "eventID";

		// Тип ставки
		private const string BetTypeName = "betType";

		// Сумма ставки
		private const string AmountName = "stake";

		// Числитель выигрыша с этой ставки
		private const string WinNumeratorName = "numerator";

		// Знаменатель выигрыша с этой ставки
		private const string WinDenominatorName = "denumerator";

		// Числитель выигрыша с этой ставки при ставке на "место"
		private const string PlaceNumeratorName = "placeNumerator";

		// Знаменатель выигрыша с этой ставки при ставке на "место"
		private const string PlaceDenominatorName = "placeDenumerator";

		// Множитель выигрыша с этой ставки
		private const string WinMultiplierName = "winMultiplier";

		// Результат ставки
		private const string BetStatusName = "betStatus";

		// ID личности, идентифицирующей, кого мы конкретно ставим
		private const string CompetitorName = "participantID";

		////////////////////////////////////////////////////////////////

		#endregion

		////////////////////////////////////////////////////////////////
		/// Члены класса - сериализуемые
		////////////////////////////////////////////////////////////////

		#region Члены класса - сериализуемые

		[SerializeField]
		private string key = "-1";

		/// <summary>
		/// Constructors replace a null race key with SportEventKey.InvalidKey, and Load rebuilds
		/// the key from a SportEventKeyDTO.
		/// </summary>
		[SerializeField]
		private ISportEventKey eventKey = SportEventKey.InvalidKey;

		[SerializeField]
		private long amount = 0;

		[SerializeField]
		private int winNumerator = 0;

		[SerializeField]
		private int winDenominator = 0;

		[SerializeField]
		private int winMultiplier = 0;

		[SerializeField]
		private int placeNumerator = -1;

		[SerializeField]
		private int placeDenominator = -1;

		/// <summary>
		/// Raw status number as saved; change it only through BetStatusId so that betStatus stays
		/// in step with it.
		/// </summary>
		[SerializeField]
		private int betStatusId = -1;

		/// <summary>
		/// Public so that BetTable can fill in a missing bet type on incoming records before
		/// merging them.
		/// </summary>
		[SerializeField]
		public BetType betType = BetType.Undefined;

		/// <summary>
		/// Only its ItemId is saved; Load rebuilds the key from the loaded race key plus that id.
		/// </summary>
		[SerializeField]
		private ISportEventItemKey competitorKey = SportEventItemKey.InvalidKey;

		#endregion

		////////////////////////////////////////////////////////////////
		/// Остальные члены класса
		////////////////////////////////////////////////////////////////

		#region Остальные члены класса

		private BetStatus betStatus = BetStatus.Undefined;

		/// <summary>
		/// The width is replaced by the measured label width on every UpdateGui call; the height
		/// stays 20.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);

		#endregion

		////////////////////////////////////////////////////////////////
		/// Конструкторы
		////////////////////////////////////////////////////////////////

		#region Конструкторы

		public BetRecord()
		{
			// Info must be created in every constructor, because the Info properties and Update
			// read the bet through it.
			info = new Info(this);
		}

		/// <summary>
		/// The numeric id is derived from key with IdGenerator.ConvertKeyToId, and a null race or
		/// competitor key becomes the matching InvalidKey.
		/// </summary>
		public BetRecord(string key, ISportEventKey eventKey,
			BetType betType, long amount,
			int numerator, int denominator, int winMultiplier,
			BetStatus betStatusId,
			ISportEventItemKey competitorKey)
		{
			this.key = key;
			id = UnityLibrary.Additions.IdGenerator.ConvertKeyToId(key);
			this.eventKey = eventKey != null ? eventKey : SportEventKey.InvalidKey;
			this.betType = betType;
			this.amount = amount;
			winNumerator = numerator;
			winDenominator = denominator;
			this.winMultiplier = winMultiplier;
			// Goes through the setter so that betStatus is set as well; if the enum value equals
			// -1, the early return leaves betStatus Undefined on a new record.
			BetStatusId = (int)betStatusId;
			this.competitorKey = competitorKey != null ? competitorKey : SportEventItemKey.InvalidKey;

			info = new Info(this);
		}

		#endregion


		////////////////////////////////////////////////////////////////
		/// Методы класса - сериализация
		////////////////////////////////////////////////////////////////

		#region Методы класса - сериализация

		bool IDataSerializable.IsArray
		{
			get { return false; }
		}

		/// <summary>
		/// Сохранение данных
		/// </summary>
		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			// Writes eleven named values inside the "BetRecord" entry; each write takes the shared
			// result flag by ref, and the lambda returns that flag.
			return DataSerializableHelper.Save(serializer, SerializationName, s =>
			{
				bool result = true;

				DataSerializableHelper.WriteToSerializer(serializer, KeyName, key, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, BetTypeName, betType, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, BetStatusName, BetStatusId, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, EventKeyName, eventKey, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, AmountName, amount, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, WinNumeratorName, winNumerator, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, WinDenominatorName, winDenominator, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, PlaceNumeratorName, placeNumerator, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, PlaceDenominatorName, placeDenominator, ref result);
				DataSerializableHelper.WriteToSerializer(serializer, WinMultiplierName, winMultiplier, ref result);
				// Only the competitor's ItemId is written; its race part comes back from the race
				// key on load.
				DataSerializableHelper.WriteToSerializer(serializer, CompetitorName, competitorKey.ItemId, ref result);

				return result;
			});
		}

		/// <summary>
		/// Загрузка данных
		/// </summary>
		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			// Nothing in this method changes the record's fields; they are assigned only in the
			// handler registered below, so a partial read never leaves a half-updated bet.
			return DataSerializableHelper.Load(serializer, SerializationName, s =>
			{
				bool result = true;

				string temp_key = DataSerializableHelper.ReadStringFromSerializer(serializer, KeyName, ref result);
				// Bet type is optional: it is read only when the earlier reads succeeded and the
				// entry exists, and otherwise becomes BetType.Undefined.
				int temp_betType = result && DataSerializableHelper.ContainsKey(serializer, BetTypeName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, BetTypeName, ref result) : (int)BetType.Undefined;
				int temp_betStatusId = DataSerializableHelper.ReadIntFromSerializer(serializer, BetStatusName, ref result);
				long temp_amount = DataSerializableHelper.ReadLongFromSerializer(serializer, AmountName, ref result);
				int temp_winNumerator = DataSerializableHelper.ReadIntFromSerializer(serializer, WinNumeratorName, ref result);
				int temp_winDenominator = DataSerializableHelper.ReadIntFromSerializer(serializer, WinDenominatorName, ref result);
				int temp_placeNumerator = -1;
				int temp_placeDenominator = -1;
				// The win multiplier is optional in the same way and defaults to 1, which makes
				// the debug label show plain odds such as 5/2 without an x suffix.
				int temp_winMultiplier = result && DataSerializableHelper.ContainsKey(serializer, WinMultiplierName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, WinMultiplierName, ref result) : 1;
				long temp_competitorId = DataSerializableHelper.ReadLongFromSerializer(serializer, CompetitorName, ref result);
				Networking.SportEventKeyDTO temp_eventKeyDTO = DataSerializableHelper.ReadFromSerializer<Networking.SportEventKeyDTO>(serializer, EventKeyName, ref result);

				// Only a fully successful read registers the assignment handler; the method then
				// returns whatever AddTrSuccessHandler reports.
				if(result)
				{
					result = serializer.AddTrSuccessHandler(() =>
					{
						id = UnityLibrary.Additions.IdGenerator.ConvertKeyToId(temp_key);
						key = temp_key;
						eventKey = new SportEventKey(temp_eventKeyDTO);
						// A stored number that is not declared in BetType falls back to Undefined
						// rather than being cast to an undeclared value.
						betType = Enum.IsDefined(typeof(BetType), temp_betType) ? (BetType)temp_betType : BetType.Undefined;
						// The setter keeps betStatus in step and maps unknown numbers to
						// BetStatus.Undefined.
						BetStatusId = temp_betStatusId;
						amount = temp_amount;
						winNumerator = temp_winNumerator;
						winDenominator = temp_winDenominator;
						placeNumerator = temp_placeNumerator;
						placeDenominator = temp_placeDenominator;
						winMultiplier = temp_winMultiplier;
						// Must come after the eventKey assignment, because the competitor key is
						// built from the newly loaded race key plus the saved item id.
						competitorKey = new SportEventItemKey(eventKey, temp_competitorId);
					});
				}

				return result;
			});
		}

		#endregion


		/// <summary>
		/// Обновления записи соответствующими данными
		/// </summary>
		public bool Update(BetRecord sourceRecord)
		{
			// Returns false only for a null source; otherwise it copies the source's values and
			// returns true.
			if(sourceRecord == null)
			{
				return false;
			}

			// Copies id and name as well, but key, placeNumerator and placeDenominator keep this
			// record's own values.
			id = sourceRecord.info.Id;
			name = sourceRecord.info.Name;
			betType = sourceRecord.info.BetType;
			eventKey = sourceRecord.info.EventKey;
			amount = sourceRecord.info.Amount;
			winNumerator = sourceRecord.info.WinNumerator;
			winDenominator = sourceRecord.info.WinDenominator;
			winMultiplier = sourceRecord.winMultiplier;
			// Routed through the setter so that betStatus follows the copied id.
			BetStatusId = sourceRecord.info.BetStatusId;
			competitorKey = sourceRecord.info.CompetitorKey;

			return true;
		}

		/// <summary>
		/// Reading returns the cached enum; writing stores the numeric id through BetStatusId,
		/// which updates both fields.
		/// </summary>
		public BetStatus Status
		{
			get { return betStatus; }
			set { BetStatusId = (int)value; }
		}

		/// <summary>
		/// Можно ли закрыть ставку
		/// </summary>
		public bool IsClosable
		{
			// Closed is not in this list, so a bet that is already closed cannot be closed again;
			// BetTable relies on this when it re-applies closes.
			get { return Status == BetStatus.Won || Status == BetStatus.Lost || Status == BetStatus.Cancelled; }
		}

		#region Сеттеры и геттеры

		/// <summary>
		/// Статус ставки
		/// </summary>
		private int BetStatusId
		{
			get { return betStatusId; }
			set
			{
				// Skips work when the value is unchanged; because betStatus is written only here,
				// both fields must start paired (-1 and Undefined) for this shortcut to hold.
				if(value == betStatusId)
				{
					return;
				}

				// A number that no BetStatus member has, for example 99, leaves betStatus
				// Undefined while betStatusId keeps the raw 99.
				if(Enum.IsDefined(typeof(BetStatus), value))
				{
					betStatus = (BetStatus)value;
				}
				else
				{
					betStatus = BetStatus.Undefined;
				}

				betStatusId = value;
			}
		}

		#endregion

		#region IGuiDebug implementation

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		/// <summary>
		/// Builds a one-line debug summary: the status name comes from BetStatusTable, and the
		/// competitor and race come through TablesManager, with --- printed for any lookup that
		/// returns null.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			NamedRecord.Info betStatusInfo = TablesManager.Instance.GetRecord<BetStatusTable, NamedRecord.Info>(BetStatusId);
			ICompetitorInfo competitorInfo = TablesManager.Instance.GetRecord<ICompetitorInfo>(competitorKey);
			IRaceInfo raceInfo = TablesManager.Instance.GetRecord<IRaceInfo>(eventKey);
			GUIContent guiText = new GUIContent();
			guiText.text = string.Format("'{0}'>{1}) betStatus({2}) = '{3}'; sportEvent('{4}') = '{5}'; betType({6}) = '{7}'; sportEventType({8}) = '{9}'; amount = {10}; winMultiplier = {11}; ", key, id, BetStatusId, betStatusInfo != null ? betStatusInfo.Name : "---", eventKey, raceInfo != null ? raceInfo.NameTimed : "---", (int)betType, betType, (int)eventKey.EventType, eventKey.EventType,
				amount, winMultiplier);
			// Odds print as numerator/denominator, with an xN suffix only when winMultiplier is
			// not 1; for 5/2 with a multiplier of 3 the text is winOdds = 5/2x3.
			guiText.text += winMultiplier == 1 ? string.Format("winOdds = {0}/{1}; ", winNumerator, winDenominator) : string.Format("winOdds = {0}/{1}x{2}; ", winNumerator, winDenominator, winMultiplier);
			// Place odds use the same winMultiplier suffix rule.
			guiText.text += winMultiplier == 1 ? string.Format("placeOdds = {0}/{1}; ", placeNumerator, placeDenominator) : string.Format("placeOdds = {0}/{1}x{2}; ", placeNumerator, placeDenominator, winMultiplier);
			guiText.text += string.Format("competior({0}) = '{1}'", competitorKey, competitorInfo != null ? competitorInfo.Name : "---");

			// Stores the measured text width so that GuiSizeHint reports the width of the latest
			// label.
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x);
			GUI.Label(viewport, guiText.text);
		}

		#endregion
	}

	/// <summary>
	/// Bet table that merges loaded bets and keeps re-applying local closes for a limited time.
	/// </summary>
	public sealed class BetTable : SerializableScriptableObjectTable<BetRecord, BetRecord.Info>
	{
		/// <summary>
		/// Seconds after the latest newly closed bet during which merges keep re-applying Closed;
		/// once this is exceeded, the next merge clears the list.
		/// </summary>
		private const int ClosedBetsUpdateMaxDuration = 300;

		/// <summary>
		/// Ids of bets closed through CloseBets; an entry drops out when a merge shows that bet no
		/// longer closable, and all entries go at once after the time limit.
		/// </summary>
		private List<long> closedBetIds = new List<long>();
		/// <summary>
		/// Set when a new id joins closedBetIds and by ResetClosedBets; it stays MinValue until
		/// then.
		/// </summary>
		private DateTime closedBetsUpdateTime = DateTime.MinValue;

		protected override string GuiTableName
		{
			get { return "Bets"; }
		}

		/// <summary>
		/// Default merge path: bets whose event type is Undefined, including bets with no race key,
		/// are discarded, and the rest are merged with no race filter.
		/// </summary>
		protected override void UpdateRecords(IEnumerable<BetRecord> records)
		{
			UpdateRecords(records.Where(b => b.InfoData.SportEventType != SportEventType.Undefined), null, BetType.Undefined);
		}

		private void UpdateRecords(IEnumerable<BetRecord> records, ISportEventKey eventKey, BetType betType)
		{
			// A betType other than Undefined fills in records that arrived without a type; records
			// that carry their own type are left alone.
			if(betType != BetType.Undefined)
			{
				foreach(BetRecord record in records)
				{
					if(record.betType == BetType.Undefined)
					{
						record.betType = betType;
					}
				}
			}

			// With a valid race key, only that race's bets of this type are replaced: existing
			// records for other races or types are kept, and incoming records for other races are
			// dropped. The kept part is copied with ToList before base.UpdateRecords runs, so the
			// filter reads the old record set.
			if(eventKey != null && eventKey.IsValid)
			{
				base.UpdateRecords(Records.Where(r => !r.InfoData.IsPlacedOnRace(eventKey, betType)).ToList().Concat(records.Where(b => b.InfoData.IsPlacedOnRace(eventKey))));
			}
			else
			{
				// Without a valid race key the incoming records are passed on as they are.
				base.UpdateRecords(records);
			}

			// After the merge, re-applies local closes to records that came back closable.
			if(closedBetIds.Any())
			{
				// Example: a bet closed at 0 s and merged again at 120 s is set Closed again; a
				// merge at 301 s clears the whole list instead, and the bet keeps its loaded
				// status.
				if((DateTime.UtcNow - closedBetsUpdateTime).TotalSeconds > ClosedBetsUpdateMaxDuration)
				{
					ResetClosedBets();
				}
				else
				{
					// Iterates over a copy because ids are removed from closedBetIds inside the
					// loop.
					List<long> oldClosedBetIds = closedBetIds.ToList();
					foreach(long closedBetId in oldClosedBetIds)
					{
						BetRecord closedBetRecord = GetRecord(closedBetId);
						// An id that has no current record stays in the list for later merges.
						if(closedBetRecord != null)
						{
							if(closedBetRecord.IsClosable)
							{
								closedBetRecord.Status = BetStatus.Closed;
							}
							else
							{
								// A record with any status other than Won, Lost or Cancelled no
								// longer needs tracking.
								closedBetIds.Remove(closedBetId);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills in missing bet types, then calls the single-argument UpdateRecords, which applies
		/// the Undefined event filter and merges with no race filter.
		/// </summary>
		private void UpdateRecords(IEnumerable<BetRecord> records, BetType betType)
		{
			if(betType != BetType.Undefined)
			{
				foreach(BetRecord record in records)
				{
					if(record.betType == BetType.Undefined)
					{
						record.betType = betType;
					}
				}
			}

			UpdateRecords(records);
		}

		/// <returns><see langword="true"/> if load scheduled</returns>
		public bool LoadRaceBets(IDataSerializer serializer, ISportEventKey eventKey, BetType betType)
		{
			// Uses the serializer as its own transaction holder and merges through the race-scoped
			// UpdateRecords, so only that race's bets of betType are replaced.
			return Load(serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, LateLoadTempRecords, records => UpdateRecords(records, eventKey, betType));
		}

		/// <returns><see langword="true"/> if load scheduled</returns>
		public bool Load(IDataSerializer serializer, BetType betType)
		{
			// Merges with no race scope; betType only fills in records that were loaded without a
			// type.
			return Load(serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, LateLoadTempRecords, records => UpdateRecords(records, betType));
		}

		/// <returns><see langword="true"/> if load scheduled</returns>
		public bool Load(IDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder, BetType betType)
		{
			// Same as the overload above, but with a separate transaction holder.
			return Load(serializer, transactionHolder, UpdateTempRecords, UpdateRecord, LoadTempRecord, LateLoadTempRecords, records => UpdateRecords(records, betType));
		}

		/// <summary>
		/// Marks each current closable bet whose Key is in betIds as Closed and records its id;
		/// returns false only when betIds is null or empty, and true even if nothing matched.
		/// </summary>
		public bool CloseBets(IEnumerable<string> betIds, bool emitChanged = true)
		{
			if(betIds == null || !betIds.Any())
			{
				return false;
			}

			// A lazy query that runs in the foreach below; betIds.Contains is evaluated once per
			// record, so betIds is enumerated many times.
			IEnumerable<BetRecord> betsToClose = Records.Where(b => b != null && b.IsClosable &&
				betIds.Contains(b.InfoData.Key));

			foreach(BetRecord bet in betsToClose)
			{
				// The timestamp moves only when an id is newly added, so closing the same bet
				// again does not extend the 300-second window.
				if(!closedBetIds.Contains(bet.Id))
				{
					closedBetIds.Add(bet.Id);
					closedBetsUpdateTime = DateTime.UtcNow;
				}

				bet.Status = BetStatus.Closed;
			}

			// Sets the base table's load time and frame counters to now, although nothing was
			// loaded.
			lastLoadTime = Time.realtimeSinceStartup;
			lastLoadFrameCount = Time.frameCount;

			if(emitChanged)
			{
				EmitChanged();
			}

			return true;
		}

		/// <summary>
		/// Forgets every locally closed bet and restarts the window timestamp; the records keep
		/// their current statuses.
		/// </summary>
		public void ResetClosedBets()
		{
			closedBetIds.Clear();
			closedBetsUpdateTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Hides the base Clear and only forwards to it; closedBetIds is left as it is.
		/// </summary>
		public new void Clear()
		{
			base.Clear();
		}
	}
}
