/*
 * Base for tables of race records of one sport event type, loaded as a whole, as a single record,
 * or per tag for in-play and grouped feeds. Each entry point passes the shared base Load the same
 * record updater and late loader. Each supplies its own temp-record builder, per-record loader and
 * final merge step. Incoming items are filtered by their eventType against SportEventType, then
 * merged into WorkData. Untagged loads go through the base sync helpers, while tagged loads update
 * and remove only records carrying that tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public abstract class RaceTable<T, TInfo>
        : SerializableScriptableObjectTable<T, TInfo>, IRaceTableSerializable
        where T : RaceRecord<T, TInfo>, IDataSerializable, new()
        where TInfo : RaceRecord<T, TInfo>.Info, IComparable<TInfo>
    {
        /// <summary>
        /// Each subclass supplies this; UpdateRecord compares it, as an int, with each item's
        /// eventType.
        /// </summary>
        protected abstract SportEventType SportEventType { get; }

        #region IDataSerializable implementation

        /// <summary>
        /// Single-record load: a fresh record is loaded in full, then merged through
        /// UpdateOnlyRecordsSync using full UpdateRecord copies, where the other loads use partial
        /// updates.
        /// </summary>
        bool ITableDataSerializable.LoadRecord(IReadDataSerializer serializer)
        {
            return Load(
                       serializer, 
                       (IDataSerializeTransactionHolder)serializer, 
                       UpdateSingleTempRecord, 
                       UpdateRecord, 
                       LoadTempRecord, 
                       LateLoadTempRecords, 
                       UpdateSingleRecords);
        }

        public override bool Load(IReadDataSerializer serializer)
        {
            // Untagged load: records load partly with a null group, and the null tag sends the
            // merge through UpdateAllRecordsSync.
            return Load(
                       serializer,
                       (IDataSerializeTransactionHolder)serializer,
                       UpdateTempRecords,
                       UpdateRecord,
                       (s, index, record, name) => LoadTempRecordPartly(s, index, record, name, null),
                       LateLoadTempRecords,
                       records => UpdateRecordsWithTag(records, null, false));
        }

        public bool LoadInPlay(
            IReadDataSerializer serializer, 
            IDataSerializeTransactionHolder transactionHolder,
            IDateTimeProvider dateTimeProvider,
            string tag)
        {
            // In-play load: records load through LoadInPlayPartly with the tag as group. Only
            // records still open for in-play betting are merged, and held untagged records are
            // kept.
            return Load(
                      serializer,
                      transactionHolder,
                      UpdateTempRecords,
                      UpdateRecord,
                      (s, index, record, name) => LoadTempInPlayRecordPartly(s, index, record, name, tag),
                      LateLoadTempRecords,
                      records => UpdateInPlayRecords(records, dateTimeProvider, tag));
        }

        public bool LoadWithTag(
            IReadDataSerializer serializer, 
            IDataSerializeTransactionHolder transactionHolder,
            string tag)
        {
            // Grouped load: like Load but under a tag, and held untagged records are also removed
            // if the feed lacks them.
            return Load(
                      serializer,
                      transactionHolder,
                      UpdateTempRecords,
                      UpdateRecord,
                      (s, index, record, name) => LoadTempRecordPartly(s, index, record, name, tag),
                      LateLoadTempRecords,
                      records => UpdateRecordsWithTag(records, tag, true));
        }

        bool UpdateSingleTempRecord(
            IReadDataSerializer serializer,
            UpdateRecordDelegate updateRecordDelegate,
            LoadRecordDelegate loadRecordDelegate,
            ref IList<T> tempRecords)
        {
            // The list is replaced by one new record loaded in full; a failed load fails the whole
            // call.
            tempRecords = new List<T>(1);
            tempRecords.Add(new T());
            if (!tempRecords[0].Load(serializer))
            {
                return false;
            }

            return true;
        }

        void UpdateSingleRecords(IEnumerable<T> records)
        {
            UpdateOnlyRecordsSync(records, UpdateRecord);
        }

        void UpdateInPlayRecords(IEnumerable<T> records, IDateTimeProvider dateTimeProvider, string tag)
        {
            UpdateRecordsWithTag(
                records != null
                    ? records
                        .Where(
                            r =>
                            {
                                // Keeps records that allow in-play random betting and finished
                                // less than LiveBettingDuration seconds before now; a finish time
                                // in the future gives a negative difference and passes.
                                return r.InfoData.InPlayRndBetAllowed &&
                                       ((dateTimeProvider.UtcNow - r.InfoData.FinishTime).TotalSeconds <
                                       Constants.LiveBettingDuration);
                            })
                    : null,
                tag,
                false);
        }

        void UpdateRecordsWithTag(IEnumerable<T> records, string tag, bool removeWithoutTag)
        {
            // No tag: the incoming set is handed to UpdateAllRecordsSync with partial updates.
            if (string.IsNullOrEmpty(tag))
            {
                UpdateAllRecordsSync(records, UpdatePartlyRecord);
            }
            else if (records != null && records.Any())
            {
                foreach (T newRecord in records)
                {
                    T record;
                    if (WorkData.TryGetValue(newRecord.Id, out record) && record != null)
                    {
                        // A held record is updated only if it has this tag or none; a record under
                        // another tag is left as it is.
                        if (record.Tag == tag || string.IsNullOrEmpty(record.Tag))
                        {
                            EventSender.SendEvent<T, T>(UpdatePartlyRecord, record, newRecord);
                        }
                    }
                    else
                    {
                        WorkData.Add(newRecord.Id, newRecord);
                    }
                }

                // Held ids missing from the feed are removed if they carry this tag or, when
                // removeWithoutTag is set, no tag. For example, with tag A, held records 1(A),
                // 2(B) and 3(untagged), and a feed of only 1: LoadWithTag removes 3 and keeps 2,
                // while LoadInPlay keeps both. ToList copies the keys so removal does not disturb
                // the enumeration.
                foreach (long id in WorkData.Keys.Except(records.Select(r => r.Id)).ToList())
                {
                    if (!(WorkData[id].Tag == tag || (removeWithoutTag && string.IsNullOrEmpty(WorkData[id].Tag))))
                    {
                        continue;
                    }

                    WorkData.Remove(id);
                }
            }
            else
            {
                // A null or empty feed removes every held record with this tag, and untagged ones
                // too when removeWithoutTag is set.
                foreach (long id in WorkData.Keys.ToList())
                {
                    if (!(WorkData[id].Tag == tag || (removeWithoutTag && string.IsNullOrEmpty(WorkData[id].Tag))))
                    {
                        continue;
                    }

                    WorkData.Remove(id);
                }
            }
        }

        /// <summary>
        /// Full copy from the loaded record; skipped if either side is null.
        /// </summary>
        void UpdateRecord(T targetRecord, T sourceRecord)
        {
            if ((targetRecord != null) && (sourceRecord != null))
            {
                targetRecord.Update(sourceRecord);
            }
        }

        /// <summary>
        /// Partial copy through UpdatePartly, used by the tagged and untagged merges.
        /// </summary>
        void UpdatePartlyRecord(T targetRecord, T sourceRecord)
        {
            if ((targetRecord != null) && (sourceRecord != null))
            {
                targetRecord.UpdatePartly(sourceRecord);
            }
        }

        protected override bool UpdateRecord(
            IReadDataSerializer serializer, 
            int index,
            LoadRecordDelegate loadRecordDelegate,
            IList<T> tempRecords)
        {
            // Steps into the item at index to read itemID.eventType before handing the item to the
            // base loader.
            if (!serializer.GoInto(index, SerializationName))
            {
                return false;
            }

            if (!serializer.GoInto("itemID"))
            {
                serializer.GoOut(SerializationName);
                return false;
            }

            // Only records of this table's event type are added
            var ok = true;
            var temp = serializer.ReadIntFromSerializer("eventType", ref ok);
            // Any failed step out marks the item as failed, so it is not loaded.
            if (!serializer.GoOut(SerializationName))
            {
                ok = false;
            }

            if (!serializer.GoOut(SerializationName))
            {
                ok = false;
            }

            // Items of another event type return true without being added, so a mixed feed does
            // not fail. For example, eventType 3 in a table whose type is 2 is skipped.
            if (ok && ((int)SportEventType == temp))
            {
                ok = base.UpdateRecord(serializer, index, loadRecordDelegate, tempRecords);
            }

            return ok;
        }

        bool LoadTempRecordPartly(
            IReadDataSerializer serializer,
            int index,
            T record,
            string name,
            string group)
        {
            // A null record is logged and fails its item.
            if (record == null)
            {
                Debug.LogWarning(string.Format("'{0}' failed to load record data due to record is null", SerializationName));
                return false;
            }

            // group carries the load's tag, which is null for the untagged load.
            return serializer.LoadSerializable(index, s => record.LoadPartly(s, group), name);
        }

        bool LoadTempInPlayRecordPartly(
            IReadDataSerializer serializer,
            int index,
            T record,
            string name,
            string group)
        {
            if (record == null)
            {
                Debug.LogWarning(string.Format("'{0}' failed to load InPlay record data due to record is null", SerializationName));
                return false;
            }

            return serializer.LoadSerializable(index, s => record.LoadInPlayPartly(s, group), name);
        }
        #endregion
    }
}
