/*
 * Holds one horse-racing competitor entry: the jockey's name plus silks, shirt color and cap color
 * ids, layered on the shared competitor record fields. The nested Info reads these fields straight
 * from the record, so callers see live values rather than a snapshot. Update copies the jockey
 * data from another record, but only after the base merge succeeds. Save and Load handle the
 * jockey keys together with the inherited data under the "CompetitorRecord" section, and Load
 * holds the read values aside until the transaction succeeds. UpdateGui resolves the ids against
 * lookup tables and appends a readable debug line.
 */
using System;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [System.Serializable]
    public class HorseCompetitorRecord: CompetitorRecord<HorseCompetitorRecord, HorseCompetitorRecord.Info>, IComparable<HorseCompetitorRecord>, IDataSerializable
    {
        /// <summary>
        /// Read-only view over the owning record. Every property reads the record's field on each
        /// access, so it reflects later changes made by Update or by a committed Load.
        /// </summary>
        [System.Serializable]
        public new class Info: CompetitorRecord<HorseCompetitorRecord, HorseCompetitorRecord.Info>.Info, IComparable<HorseCompetitorRecord.Info>
        {
            #region Constructors
            public Info( HorseCompetitorRecord record ): base( record )
            {
            }
            #endregion

            #region Properties
            public string JockeyName
            {
                get { return record.jockeyName; }
            }

            public int JockeySilksId
            {
                get { return record.jockeySilksId; }
            }

            public int JockeyShirtColorId
            {
                get { return record.jockeyShirtColorId; }
            }

            public int JockeyCapColorId
            {
                get { return record.jockeyCapColorId; }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Forwards to the record's protected virtual SportEventType. A subclass override, such
            /// as JumpsCompetitorRecord returning Jumping, therefore also decides the sport this
            /// Info reports and which sport-specific tables UpdateGui queries.
            /// </summary>
            public override SportEventType SportEventType
            {
                get { return record.SportEventType; }
            }

            /// <summary>
            /// Adds the typed IComparable for Info; the ordering comes entirely from the base
            /// CompareTo.
            /// </summary>
            public int CompareTo( HorseCompetitorRecord.Info competitorInfo )
            {
                return base.CompareTo( competitorInfo );
            }
            #endregion
        }

        #region Fields
        // json serialization names
        private const string SerializationName = "CompetitorRecord";
        /// <summary>
        /// JSON keys differ from the field names: jockeyName is stored as "participantName", the
        /// silks id as "silkPattern", the shirt color id as "participantColor" and the cap color id
        /// as "capColor". Renaming either side stops existing data from being read into these
        /// fields.
        /// </summary>
        private const string JockeyNameName = "participantName";
        private const string JockeySilksIdName = "silkPattern";
        private const string JockeyShirtColorIdName = "participantColor";
        private const string JockeyCapColorIdName = "capColor";

        [SerializeField]
        private string jockeyName = string.Empty;
        /// <summary>
        /// -1 is the unset id for silks, shirt color and cap color; UpdateGui prints "---" when an
        /// id finds no table record.
        /// </summary>
        [SerializeField]
        private int jockeySilksId = -1;
        [SerializeField]
        private int jockeyShirtColorId = -1;
        [SerializeField]
        private int jockeyCapColorId = -1;
        #endregion

        #region Constructors
        /// <summary>
        /// Info is created here and bound to this instance, so each record has its own view.
        /// </summary>
        public HorseCompetitorRecord()
        {
            info = new HorseCompetitorRecord.Info( this );
        }
        #endregion

        #region Properties
        /// <summary>
        /// Overridden by JumpsCompetitorRecord and read through Info.SportEventType.
        /// </summary>
        protected virtual SportEventType SportEventType
        {
            get { return BelnoRix.SportEventType.HorseRacing; }
        }
        #endregion

        #region Methods
        #region IComparable implementation
        public int CompareTo( HorseCompetitorRecord competitorRecord )
        {
            return base.CompareTo( competitorRecord );
        }
        #endregion

        #region ICompetitorRecord implementation
        /// <summary>
        /// Returns false when the source is null or the base merge fails, and in both cases the
        /// jockey fields stay unchanged. Otherwise all four jockey fields are overwritten from the
        /// source's Info, even when the source holds empty or -1 values.
        /// </summary>
        public bool Update( HorseCompetitorRecord sourceRecord )
        {
            if( sourceRecord == null )
                return false;

            if( !( base.Update( sourceRecord ) ) )
                return false; // already failed

            jockeyName = sourceRecord.info.JockeyName;
            jockeySilksId = sourceRecord.info.JockeySilksId;
            jockeyShirtColorId = sourceRecord.info.JockeyShirtColorId;
            jockeyCapColorId = sourceRecord.info.JockeyCapColorId;

            return true;
        }
        #endregion

        #region IDataSerializable implementation
        bool IDataSerializable.IsArray
        {
            get { return false; }
        }

        bool IDataSerializable.Save( IDataSerializer serializer )
        {
            return DataSerializableHelper.Save( serializer, SerializationName, ( s ) =>
            {
                // this.Save does not reach this explicit interface member, so nothing recurses.
                // Its result seeds success, which each following write receives by ref, and the
                // final value is returned.
                bool success = this.Save( serializer );
                DataSerializableHelper.WriteToSerializer( serializer, JockeyNameName, jockeyName, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, JockeySilksIdName, jockeySilksId, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, JockeyShirtColorIdName, jockeyShirtColorId, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, JockeyCapColorIdName, jockeyCapColorId, ref success );
                return success;
            } );
        }

        // auxiliary temporary fields; used to be commited on success of transaction
        bool IReadDataSerializable.Load( IReadDataSerializer serializer )
        {
            return DataSerializableHelper.Load( serializer, SerializationName, ( s ) =>
            {
                bool loadSubsequently = true;
                // Reads go into locals. The base fields are loaded only if loadSubsequently is
                // still true after all four jockey reads. The shirt and cap color reads pass -1,
                // the same value the fields default to.
                string temp_jockeyName = DataSerializableHelper.ReadStringFromSerializer( serializer, JockeyNameName, ref loadSubsequently, true );
                int temp_jockeySilksId = DataSerializableHelper.ReadIntFromSerializer( serializer, JockeySilksIdName, ref loadSubsequently, false );
                int temp_jockeyShirtColorId = DataSerializableHelper.ReadIntFromSerializer( serializer, JockeyShirtColorIdName, ref loadSubsequently, true, -1 );
                int temp_jockeyCapColorId = DataSerializableHelper.ReadIntFromSerializer( serializer, JockeyCapColorIdName, ref loadSubsequently, true, -1 );
                
                if( loadSubsequently )
                    loadSubsequently = this.Load( serializer );

                // if there are any sub-records which can fail reading, this should be
                // merged into one atomic transaction at the end of top level read method
                if( loadSubsequently )
                    loadSubsequently = serializer.AddTrSuccessHandler( () => // only success possible, lambda
                    {
                        // Runs only when the serializer's transaction succeeds, so a failed read
                        // or a failure elsewhere in the same transaction leaves the previous
                        // jockey values in place.
                        jockeyName = temp_jockeyName;
                        jockeySilksId = temp_jockeySilksId;
                        jockeyShirtColorId = temp_jockeyShirtColorId;
                        jockeyCapColorId = temp_jockeyCapColorId;
                    } );

                // False when any read, the base load or the handler registration failed.
                return loadSubsequently;
            } );
        }
        #endregion

        #region IGuiDebug implementation
        protected override void UpdateGui( GUIContent content )
        {
            // Silks and horse coloration are looked up per sport event type, while cap and shirt
            // colors come from one color table keyed only by id. The coloration id comes from the
            // inherited Info.ColorationId.
            JockeyShirtRecord.Info jockeyShirt = TablesManager.Instance.GetRecord<JockeyShirtRecord.Info>( jockeySilksId, info.SportEventType );
            ColorRecord.Info jockeyCap = TablesManager.Instance.GetRecord<ColorRecord.Info>( jockeyCapColorId );
            ColorRecord.Info jockeyShirtColor = TablesManager.Instance.GetRecord<ColorRecord.Info>( jockeyShirtColorId );
            CompetitorColorationRecord.Info horseColoration = TablesManager.Instance.GetRecord<CompetitorColorationRecord.Info>( info.ColorationId, info.SportEventType );
            
            // Appends to text the caller has already set and shows each unresolved id as "---".
            // For example, jockeySilksId -1 with no matching record gives "jockeySilks(-1) =
            // '---'".
            content.text += string.Format( "; jockeyName = '{0}'; jockeySilks({1}) = '{2}'; capColor({3}) = '{4}'; shirtColor({5}) = '{6}'; ", 
                                           jockeyName, 
                                           jockeySilksId, ( jockeyShirt != null ) ? jockeyShirt.Name : "---",
                                           jockeyCapColorId, ( jockeyCap != null ) ? jockeyCap.Name : "---",
                                           jockeyShirtColorId, ( jockeyShirtColor != null ) ? jockeyShirtColor.Name : "---");
                                           content.text += string.Format( "horseColoration({0}) = '{1}'", 
                                           info.ColorationId, ( horseColoration != null ) ? horseColoration.Name : "---");
        }
        #endregion
        #endregion
    }
}
