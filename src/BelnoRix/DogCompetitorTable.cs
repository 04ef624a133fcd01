/*
 * Keeps greyhound competitors, merging incoming records into the table through AppendRecordsSync.
 * When the table is loaded for a specific event, each loaded record is stamped with that event's
 * key before the update. LoadForEvent hands the table's load pipeline the temp-record builder, the
 * per-record updater and the stamping step as delegates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;
using UnityLibrary;

namespace BelnoRix
{
    [Serializable]
    public sealed class DogCompetitorTable : SerializableScriptableObjectTable<DogCompetitorRecord, DogCompetitorRecord.Info>, ISportEventDataSerializable
    {
        /// <summary>
        /// Comparer passed to AppendRecordsSync, taken from the shared competitor record's
        /// UpdatedComparer.
        /// </summary>
        IComparer<DogCompetitorRecord.Info> updatedComparer = new CompetitorRecord<DogCompetitorRecord, DogCompetitorRecord.Info>.UpdatedComparer();

        protected override string GuiTableName { get { return "Dog Competitors"; } }

        protected override void UpdateRecords(IEnumerable<DogCompetitorRecord> records)
        {
            AppendRecordsSync(records, UpdateRecord, 1000, 500, updatedComparer);
        }

        private void UpdateRecord(DogCompetitorRecord targetRecord, DogCompetitorRecord sourceRecord)
        {
            if (targetRecord != null && sourceRecord != null)
                targetRecord.Update(sourceRecord);
        }

        private bool UpdateRaceRecords(IList<DogCompetitorRecord> records, ISportEventKey eventKey)
        {
            // A null key or list is not treated as an error: the step returns true, so the load
            // goes on without stamping.
            if (eventKey == null || records == null)
                return true;

            foreach (DogCompetitorRecord record in records)
            {
                record.UpdateEventKey(eventKey);
            }
            return true;
        }

		#region ISportEventDataSerializable implementation
		bool ISportEventDataSerializable.LoadForEvent(IDataSerializer serializer, ISportEventKey eventKey)
        {
            // The same serializer fills both serializer arguments. The lambda captures eventKey,
            // so every record loaded in this call receives it.
            return Load(serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, 
                        (IList<DogCompetitorRecord> records) => { return UpdateRaceRecords(records, eventKey); }, 
                        UpdateRecords);
           
        }
		#endregion
    }
}
