/*
 * Greyhound competitor record that reuses the shared competitor logic for comparison, updating,
 * saving and loading. It wraps its serialized data in a "CompetitorRecord" section. Its Info fixes
 * the sport type to greyhounds and adds a jacket id. The debug label is extended with the dog's
 * coloration name, looked up in the coloration table.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using BelnoRix.Networking;
using UnityLibrary.Tables;
using UnityLibrary;

namespace BelnoRix
{
	public sealed class DogCompetitorRecord : CompetitorRecord<DogCompetitorRecord, DogCompetitorRecord.Info>, IComparable<DogCompetitorRecord>, IDataSerializable, IReadDataSerializable
	{
		#region Serialization
		const string SerializationName = "CompetitorRecord";
		#endregion


		public DogCompetitorRecord()
		{
			info = new Info(this);
		}

		#region Helper methods
		public int CompareTo(DogCompetitorRecord competitorRecord)
		{
			return base.CompareTo(competitorRecord);
		}

		public bool Update(DogCompetitorRecord sourceRecord)
		{
			if (sourceRecord == null)
				return false;

            // Returns false both for a null source and when the base update reports failure.
            if (!base.Update(sourceRecord))
                return false;
			return true;
		}
		#endregion

		#region IDataSerializable implementation
		bool IDataSerializable.IsArray { get { return false; } }

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName, (IDataSerializer s) => 
			{
                // Calls the base record's Save, not this explicit interface method, inside the
                // section that DataSerializableHelper opens.
                bool ok = Save(serializer);

				return ok;
			});
		}
		#endregion

		#region IReadDataSerializable implementation
		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (IReadDataSerializer s) =>
			{
				bool ok = true;

				if (ok)
				{
					ok = Load(serializer);
				}
				
				return ok;
			});
		}
		#endregion
		protected override void UpdateGui(GUIContent content)
		{
			// The lookup is keyed by greyhounds, so the id resolves among dog colorations; a
			// missing record prints "---".
			CompetitorColorationRecord.Info colorationRecordInfo = TablesManagerBase<TablesManager>.Instance.GetRecord<CompetitorColorationRecord.Info>(info.ColorationId, SportEventType.Greyhounds);
			content.text += string.Format("; dogColoration({0}) = '{1}'", info.ColorationId, colorationRecordInfo != null ? colorationRecordInfo.Name : "---");
		}
        public class Info : CompetitorRecord<DogCompetitorRecord, DogCompetitorRecord.Info>.Info, IComparable<DogCompetitorRecord.Info>
        {
            public Info(DogCompetitorRecord record) : base(record) { }

			/// <summary>
			/// Only a runner has a jacket: a runner with Number 4 gives 4, and any other status
			/// gives -1.
			/// </summary>
			public int JacketId { get { return Status == CompetitorStatus.Runner ? Number: -1; } }

			public override SportEventType SportEventType { get { return SportEventType.Greyhounds; } }

			public int CompareTo(DogCompetitorRecord.Info competitorInfo) { return base.CompareTo(competitorInfo); }
        }
    }
}
