/*
 * Holds trotting competitor records, exposes them as horse competitor info, and plugs per-event
 * loading into the base table's Load pipeline.
 */
using System.Collections.Generic;

namespace BelnoRix
{
	public sealed class TrottingCompetitorTable : UnityLibrary.Tables.SerializableScriptableObjectTable<TrottingCompetitorRecord, HorseCompetitorRecord.Info>, ISportEventDataSerializable
	{
		private IComparer<HorseCompetitorRecord.Info> updatedComparer = new CompetitorRecord<HorseCompetitorRecord, HorseCompetitorRecord.Info>.UpdatedComparer();

		protected override string GuiTableName
		{
			get { return "Trotting Competitors"; }
		}

		protected override void UpdateRecords(IEnumerable<TrottingCompetitorRecord> records)
		{
			// Merges incoming records through the base AppendRecordsSync, with UpdateRecord as the
			// per-record merge callback.
			AppendRecordsSync(records, UpdateRecord, 1000, 500, updatedComparer);
		}

		private void UpdateRecord(TrottingCompetitorRecord targetRecord, TrottingCompetitorRecord sourceRecord)
		{
			if (targetRecord == null || sourceRecord == null)
			{
				return;
			}

			targetRecord.Update(sourceRecord);
		}

		// - ISportEventDataSerializable

		private bool UpdateRaceRecords(IList<TrottingCompetitorRecord> records, ISportEventKey eventKey)
		{
			if (eventKey == null || records == null)
			{
				// Returns true even for missing input, so a null key or list does not report
				// failure to Load.
				return true;
			}

			foreach (TrottingCompetitorRecord d in records)
			{
				d.UpdateEventKey(eventKey);
			}

			return true;
		}

		bool ISportEventDataSerializable.LoadForEvent(UnityLibrary.Serialization.IDataSerializer serializer, ISportEventKey eventKey)
		{
			// The lambda captures eventKey, so each loaded record is stamped with the event it was
			// loaded for.
			return Load(serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, records => UpdateRaceRecords(records, eventKey), UpdateRecords);
		}
	}
}
