/*
 * Holds a table's records keyed by id. The serialized list is copied into a dictionary on first
 * access, and every later lookup, count, enumeration and update goes through that dictionary.
 * Nothing here writes the dictionary back into the serialized list. The update helpers either
 * replace all records, merge records in through a callback, or append records and trim the table
 * to a size limit. EmitChanged raises Changed.
 */
using System;
using System.Linq;
using BelnoRix;
using UnityEngine;
using System.Collections;
using UnityLibrary.Debuging;
using System.Collections.Generic;
using UnityLibrary.Additions;
namespace UnityLibrary.Tables
{
    [Serializable]
	public abstract class ScriptableObjectTable<TRecord, TInfo> : BaseTable, ITable<TRecord, TInfo>
		where TRecord : IRecord<TInfo>
	{
		public override event Action Changed;

        [SerializeField]
		private List<TRecord> records = new List<TRecord>();
        private Dictionary<long, TRecord> workData;
        private System.Type infoType;

		public TInfo Get(long id)
		{
			TRecord record;
			// Both a missing id and a null record give default(TInfo).
			return WorkData.TryGetValue(id, out record) && record != null ? record.Info : default(TInfo);
		}

		public TInfo Get(string id)
		{
			return Get(IdGenerator.ConvertKeyToId(id));
		}

		public IEnumerable<TInfo> Data
		{
			get { return WorkData.Values.Select(r => r.Info); }
		}

        public override System.Type InfoType
        {
            get
            {
                if (infoType == null)
                {
                    infoType = typeof(TInfo);
                }

                return infoType;
            }
        }
        

		public int Count
		{
			get { return WorkData.Count; }
		}

		protected void EmitChanged()
		{
			Changed.SendEvent();
		}

		public override T GetRecord<T>(long id)
		{
			var record = Get(id);
			// The cast goes through object so any T compiles; an info that is not a T gives null.
			return (object)record as T;
		}

		public override IEnumerable<T> GetRecords<T>()
		{
			// Enumerable.Cast throws during enumeration if an info is not a T.
			return Data.Cast<T>();
		}

		public override float LastLoadTime
		{
			get { return 0; }
		}

		public override float LastLoadFrameCount
		{
			get { return 0; }
		}

		public override void Free()
		{
		}


		protected TRecord GetRecord(long id)
		{
			TRecord record;
			if (WorkData.TryGetValue(id, out record))
				return record;

			return default(TRecord);
		}

		private bool Add(bool isNew, long id, TRecord record)
		{
			if (record == null)
				return false;

			// -1 is refused only for records added under a given id; new records receive an id
			// from IdGenerator instead.
			if (!isNew && id == -1)
			{
				Debug.LogWarning(string.Format("Table: can't add record with '{0}' ID to '{1}' table due to record is invalid", id, name));
				return false;
			}

			if (isNew)
			{
				id = IdGenerator.GetUniqueId(WorkData);
			}


			// A record already stored under the id is dropped and the new one takes its place; the
			// field can be used directly because GetRecord has already built it through WorkData.
			var oldRecord = GetRecord(id);
			if (oldRecord != null)
			{
				workData.Remove(id);
			}

			record.Id = id;
			WorkData.Add(id, record);

			return true;
		}

		public bool Add(long id, TRecord record)
		{
			return Add(false, id, record);
		}


		protected Dictionary<long, TRecord> WorkData
		{
			get
			{
				if (workData == null)
				{
					workData = new Dictionary<long, TRecord>();
					foreach (var record in records)
					{
						// Null records are skipped, and for a repeated id the first record wins.
						if (record == null || workData.ContainsKey(record.Id))
							continue;
						
						workData.Add(record.Id, record);
					}
				}

				return workData;
			}
		}

		public IEnumerable<TRecord> Records { get { return WorkData.Values; } }

        protected virtual void UpdateRecords(IEnumerable<TRecord> records)
        {
            UpdateAllRecords(records);
        }

		protected void UpdateAllRecords(IEnumerable<TRecord> records)
		{
			WorkData.Clear();

			if (records != null)
			{
				List<long> duplicatedIds = null;

				foreach (var record in records)
				{
					// Example: ids 1, 2, 1, 1 keep the first 1 and the 2, and the warning reports
					// one duplicate, id 1.
					if (record != null && !WorkData.ContainsKey(record.Id))
					{
						WorkData.Add(record.Id, record);
					}
					else if (record != null && (duplicatedIds == null || !duplicatedIds.Contains(record.Id)))
					{
						if (duplicatedIds == null)
							duplicatedIds = new List<long>();
						
						duplicatedIds.Add(record.Id);
					}
				}

				if (duplicatedIds != null)
					Debug.LogWarningFormat("{0} can't to add {1} records with following duplicated IDs: {2}", GetType().Name, duplicatedIds.Count, string.Join(", ", duplicatedIds.Select(r => r.ToString()).ToArray()));
			}
		}

		protected void UpdateOnlyRecordsSync(IEnumerable<TRecord> records, Action<TRecord, TRecord> updateRecordCollback)
		{
			if (records == null || !records.Any())
			{
				return;
			}

			foreach (var record in records)
			{
				TRecord oldRecord;
				if (WorkData.TryGetValue(record.Id, out oldRecord) && oldRecord != null)
				{
					updateRecordCollback.SendEvent(oldRecord, record);
				}
				else
				{
					WorkData.Add(record.Id, record);
				}
			}
		}

		protected void UpdateAllRecordsSync(IEnumerable<TRecord> records, Action<TRecord, TRecord> updateRecordCollback)
		{
			if (records == null || !records.Any())
			{
				// Null or empty input clears the whole table, unlike the other Sync methods, which
				// leave it as it is.
				UpdateAllRecords(records);
				return;
			}

			foreach (var record in records)
			{
				TRecord oldRecord;
				if (WorkData.TryGetValue(record.Id, out oldRecord) && oldRecord != null)
				{
					updateRecordCollback.SendEvent(oldRecord, record);
				}
				else
				{
					WorkData.Add(record.Id, record);
				}
			}

			// Keys are copied with ToList because the dictionary cannot be changed while its keys
			// are enumerated.
			foreach (var oldKey in WorkData.Keys.Except(records.Select(r => r.Id)).ToList())
			{
				WorkData.Remove(oldKey);
			}
		}

		protected void AppendRecordsSync(IEnumerable<TRecord> records, Action<TRecord, TRecord> updateRecordCollback, int maxCount, int normalCount, IComparer<TInfo> removeOrderByComparer)
		{
			if (records == null || !records.Any())
			{
				return;
			}

			foreach (var record in records)
			{
				TRecord oldRecord;
				if (WorkData.TryGetValue(record.Id, out oldRecord) && oldRecord != null)
				{
					updateRecordCollback.SendEvent(oldRecord, record);
				}
				else
				{
					WorkData.Add(record.Id, record);
				}
			}

			// Example with 12 records and maxCount 10: normalCount 8 removes 4; normalCount 0
			// removes 2; normalCount 15 is clamped to 10 and removes 2.
			if (maxCount > 0 && WorkData.Count() > maxCount)
			{
				normalCount = Mathf.Min(normalCount, maxCount);

				var removingCount = normalCount <= 0 ? WorkData.Count() - maxCount : WorkData.Count() - normalCount;

				// With a comparer, the records ordered first are removed, including ones just
				// appended. Without a comparer, only ids missing from the incoming batch are
				// removed, in dictionary enumeration order, so fewer than removingCount may go.
				var removingRecords = removeOrderByComparer != null ? WorkData.Values.OrderBy(v => v.Info, removeOrderByComparer).Take(removingCount).Select(r => r.Id).ToList() :
					WorkData.Keys.Except(records.Select(r=>r.Id)).Take(removingCount).ToList();

				foreach (var removingKey in removingRecords)
				{
					WorkData.Remove(removingKey);
				}
			}
		}

		protected void Clear()
		{
			WorkData.Clear();
		}
	}
}
