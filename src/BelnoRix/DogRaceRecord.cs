/*
 * Greyhound race record that leaves saving, loading and comparison to the shared race record and
 * only wraps the serialized data in a "DogRaceRecord" section.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using BelnoRix.Networking;

namespace BelnoRix
{
    public sealed class DogRaceRecord : RaceRecord<DogRaceRecord, DogRaceRecord.Info>, IComparable<DogRaceRecord>, IDataSerializable, IGuiDebug, IReadDataSerializable
    {
        #region Serialization
        const string SerializationName = "DogRaceRecord";
        #endregion

        public DogRaceRecord()
        {
            info = new Info(this);
        }

		#region IDataSerializable implementation
		bool IDataSerializable.IsArray { get { return false; } }

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName, (IDataSerializer s) => 
			{
                // The inner Save and Load are the base race record's, run inside the named section
                // opened by DataSerializableHelper.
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
				bool ok = Load(serializer);
				
				return ok;
			});
		}
		#endregion

		#region Nested classes
		/// <summary>
		/// The new modifier hides the inherited Info type, so DogRaceRecord.Info names this class
		/// and its typed CompareTo.
		/// </summary>
		public new class Info : RaceRecord<DogRaceRecord, DogRaceRecord.Info>.Info, IComparable<DogRaceRecord.Info>
		{
			public Info(DogRaceRecord record) : base(record) { }


			public int CompareTo(DogRaceRecord.Info compareInfo) { return base.CompareTo(compareInfo); }
		}
		#endregion
	}
}
