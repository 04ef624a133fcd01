/*
 * Horse race record with no fields of its own: it reuses the generic race record data and only
 * fixes the serialization section name "HorseRaceRecord" and the typed comparisons. Save and Load
 * each wrap the inherited field handling inside that named section and pass its result straight
 * back.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [System.Serializable]
    public sealed class HorseRaceRecord: RaceRecord<HorseRaceRecord, HorseRaceRecord.Info>, IComparable<HorseRaceRecord>, IDataSerializable, IGuiDebug
    {
        /// <summary>
        /// Typed Info view; CompareTo defers entirely to the base race Info ordering.
        /// </summary>
        [System.Serializable]
        public new class Info: RaceRecord<HorseRaceRecord, HorseRaceRecord.Info>.Info, IComparable<HorseRaceRecord.Info>
        {
            #region Constructors
            public Info( HorseRaceRecord record ): base( record )
            {
            }
            #endregion

            #region Methods
            public int CompareTo( HorseRaceRecord.Info compareInfo )
            {
                return base.CompareTo( compareInfo );
            }
            #endregion
        }

        #region Fields
        // json serialization names
        private const string SerializationName = "HorseRaceRecord";
        #endregion

        #region Constructors
        /// <summary>
        /// Binds a new Info view to this record.
        /// </summary>
        public HorseRaceRecord()
        {
            info = new HorseRaceRecord.Info( this );
        }
        #endregion

        #region Methods
        #region IDataSerializable implemetation
        bool IDataSerializable.IsArray
        {
            get { return false; }
        }

        bool IDataSerializable.Save( IDataSerializer serializer )
        {
            // this.Save is not this explicit member, so the call writes the inherited race fields
            // inside the "HorseRaceRecord" section without recursing.
            return DataSerializableHelper.Save( serializer, SerializationName, ( s ) =>
            {
                bool success = this.Save( serializer );
                
                return success;
            } );
        }

        bool IReadDataSerializable.Load( IReadDataSerializer serializer )
        {
            // Loads the inherited race fields from inside the named section, and that result is
            // the whole return value.
            return DataSerializableHelper.Load( serializer, SerializationName, ( s ) =>
            {
                bool success = this.Load( serializer );
                
                return success;
            } );
        }
        #endregion
        #endregion
    }
}
