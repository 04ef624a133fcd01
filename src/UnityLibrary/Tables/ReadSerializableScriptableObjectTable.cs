/*
 * Loads a table's records from a read serializer inside a section named SerializationName,
 * building them in a temporary list first. The records replace the table's records only after the
 * surrounding transaction succeeds. The public Load passes the default steps to the protected
 * overload as delegates, so a subclass can replace any single step. UpdateTempRecords walks the
 * serializer's array, UpdateRecord creates or refills one record per index, and LoadTempRecord
 * reads that record. LateLoadTempRecords can then reject the whole batch. On success a handler
 * stamps the load time and frame, applies the list through UpdateRecords and calls OnLoaded;
 * EmitChanged runs on commit.
 */
using System;
using System.Linq;
using BelnoRix;
using UnityEngine;
using System.Collections;
using UnityLibrary.Debuging;
using System.Collections.Generic;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;
namespace UnityLibrary.Tables
{
	[Serializable]
	public abstract class ReadSerializableScriptableObjectTable<TRecord, TInfo> : ScriptableObjectGUITable<TRecord, TInfo>, IReadDataSerializable
		where TRecord : class, IRecord<TInfo>, IReadDataSerializable, new()
	{

		protected delegate bool LoadRecordDelegate(IReadDataSerializer serializer, int index, TRecord record, string name);

		protected delegate bool UpdateRecordDelegate(IReadDataSerializer serializer, int index, LoadRecordDelegate loadRecordDelegate, IList<TRecord> tempRecords);

		protected delegate bool UpdateTempRecordsDelegate(IReadDataSerializer serializer, UpdateRecordDelegate updateRecordDelegate, LoadRecordDelegate loadRecordDelegate, ref IList<TRecord> tempRecords);

		protected float lastLoadTime;
		protected int lastLoadFrameCount;

		public override float LastLoadTime
		{
			// A stored time later than the current real-time clock reads as 0, so callers never
			// see a load time in the future.
			get { return lastLoadTime <= Time.realtimeSinceStartup ? lastLoadTime : 0; }
		}

		public override float LastLoadFrameCount
		{
			get { return lastLoadFrameCount <= Time.frameCount ? lastLoadFrameCount : 0; }
		}

		private string serializationName;

		protected virtual string SerializationName
		{
			// The runtime type name is cached on first use, so each concrete subclass gets its own
			// section name; an empty cached name is recomputed like null.
			get { return string.IsNullOrEmpty(serializationName) ? serializationName = GetType().Name : serializationName; }
		}

		public virtual bool Load(IReadDataSerializer serializer)
		{
			// The same serializer acts both as reader and as transaction holder, whose handlers
			// decide when the loaded records take effect.
			return Load(serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, LateLoadTempRecords, UpdateRecords);
		}

		protected virtual bool Load(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder, UpdateTempRecordsDelegate updateTempRecordsDelegate, UpdateRecordDelegate updateRecordDelegate,
			LoadRecordDelegate loadTempRecordDelegate, Func<IList<TRecord>, bool> lateLoadTempRecordsDelegate, Action<IList<TRecord>> updateRecordsDelegate)
		{
			var loaded = DataSerializableHelper.Load(serializer, SerializationName, s =>
			{
				if (!ValidateSerializerBeforeLoad(s))
					return false;

				IList<TRecord> tempRecords = null;
				// A null update delegate counts as a failed load, not an empty one.
				var successUpdated = (updateTempRecordsDelegate != null && updateTempRecordsDelegate(s, updateRecordDelegate, loadTempRecordDelegate, ref tempRecords));

				if (successUpdated && lateLoadTempRecordsDelegate != null)
				{
					successUpdated = lateLoadTempRecordsDelegate(tempRecords);
				}

				if (successUpdated)
				{
					// Records are not applied here; only the success handler registered in
					// OnTempRecordsLoaded applies them, so the current records stay as they are
					// until the transaction succeeds.
					successUpdated = OnTempRecordsLoaded(transactionHolder, updateRecordsDelegate, tempRecords);
				}

				// tempRecords can still be null when the update delegate was missing.
				if (!successUpdated && tempRecords != null)
				{
					tempRecords.Clear();
				}

				return successUpdated;
			});
			return loaded;
		}

		protected virtual bool UpdateTempRecords(IReadDataSerializer serializer, UpdateRecordDelegate updateRecordDelegate, LoadRecordDelegate loadRecordDelegate, ref IList<TRecord> tempRecords)
		{
			var records = serializer.ArrayLength;
			// With this fresh list each index i equals Count, so UpdateRecord creates a new record
			// every time; its refill branch serves only callers that pass a list already holding
			// entries.
			tempRecords = new List<TRecord>();
			for (var i = 0; i < records; i++)
			{
				// The first record that fails stops the loop, and Load then clears the partly
				// filled list.
				if (!updateRecordDelegate(serializer, i, loadRecordDelegate, tempRecords))
					return false;
			}
			return true;
		}

		protected virtual bool UpdateRecord(IReadDataSerializer serializer, int index, LoadRecordDelegate loadRecordDelegate, IList<TRecord> tempRecords)
		{
			// Example: index 3 with 3 entries creates and appends a new record; index 1 with 3
			// entries reloads tempRecords[1] in place.
			if (index >= tempRecords.Count())
			{
				var record = Activator.CreateInstance<TRecord>();
				// Each record is read under its index as its name, e.g. "0", "1".
				if (loadRecordDelegate == null || !loadRecordDelegate(serializer, index, record, index.ToString()))
					return false;

				tempRecords.Add(record);
			}
			else
			{
				if (loadRecordDelegate == null || !loadRecordDelegate(serializer, index, tempRecords[index], index.ToString()))
					return false;
			}
			return true;
		}

		protected virtual bool LateLoadTempRecords(IList<TRecord> records)
		{
			// Hook for checking or post-processing the whole batch; returning false aborts the
			// load and clears the list.
			return true;
		}

		protected bool LoadTempRecord(IReadDataSerializer serializer, int index, TRecord record, string name)
		{
			return DataSerializableHelper.Load(serializer, index, record, name);
		}

		protected virtual void OnLoaded()
		{
		}

		protected virtual bool OnTempRecordsLoaded(IDataSerializeTransactionHolder transactionHolder, Action<IList<TRecord>> updateRecordsDelegate, IList<TRecord> tempRecords)
		{
			// The closure holds tempRecords, so the list built during loading is what
			// UpdateRecords receives later.
			var handlerAdded = transactionHolder.AddTrSuccessHandler(() =>
			{
				lastLoadTime = Time.realtimeSinceStartup;
				lastLoadFrameCount = Time.frameCount;
				updateRecordsDelegate.SendEvent(tempRecords);
				OnLoaded();
			});

			// Short-circuit: the commit handler is only added if the success handler was added.
			handlerAdded = handlerAdded && transactionHolder.AddTrCommitedHandler(EmitChanged);

			return handlerAdded;
		}

		protected virtual bool ValidateSerializerBeforeLoad(IReadDataSerializer serializer)
		{
			if (serializer == null)
				return false;

			return true;
		}
	}
}
