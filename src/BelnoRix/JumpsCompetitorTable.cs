/*
 * Jumping counterpart of the horse competitor table, with the same merge flow and per-event
 * loading. It is typed to JumpsCompetitorRecord but still uses HorseCompetitorRecord.Info for its
 * views and ordering. Incoming records are merged into the stored ones through Update, and a
 * per-event load stamps the event key on each record first.
 */
using System.Collections.Generic;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class JumpsCompetitorTable: SerializableScriptableObjectTable<JumpsCompetitorRecord, HorseCompetitorRecord.Info>, ISportEventDataSerializable
    {
        #region Fields
        // must be same as default comparer for Linq OrderBy()
        private IComparer<HorseCompetitorRecord.Info> updatedComparer = new HorseCompetitorRecord.UpdatedComparer();
        #endregion

        #region Constructors
        public JumpsCompetitorTable()
        {
        }
        #endregion

        #region Properties
        protected override string GuiTableName
        {
            get { return "Jumping Competitors"; }
        }
        #endregion

        #region Methods

        #region SerializableScriptableObjectTable implementation
        protected override void UpdateRecords( IEnumerable<JumpsCompetitorRecord> records )
        {
            // UpdateRecord is the merge callback, so a matched pair is merged through the
            // inherited HorseCompetitorRecord.Update.
            AppendRecordsSync( records, UpdateRecord, 1000, 500, updatedComparer );
        }

        /// <summary>
        /// Skips the merge when either side is null, and a false result from Update is ignored.
        /// </summary>
        private void UpdateRecord( JumpsCompetitorRecord targetRecord, JumpsCompetitorRecord sourceRecord )
        {
            if( ( targetRecord != null ) && ( sourceRecord != null ) )
            {
                targetRecord.Update( sourceRecord );
            }
        }

        /// <summary>
        /// Sets the event key on each record; a null key or list makes this a no-op. It always
        /// returns true, so this step never reports failure.
        /// </summary>
        private bool UpdateRaceRecords( IList<JumpsCompetitorRecord> records, ISportEventKey eventKey )
        {
            if( ( eventKey != null ) && ( records != null ) )
            {
                foreach( JumpsCompetitorRecord currRecord in records )
                {
                    currRecord.UpdateEventKey( eventKey );
                }
            }
            return true; // always update
        }
        #endregion

        #region ISportEventDataSerializable implementation
        bool ISportEventDataSerializable.LoadForEvent( IDataSerializer serializer, ISportEventKey eventKey )
        {
            // The lambda captures eventKey for the generic Load's per-record stamping step.
            return this.Load( serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, ( IList<JumpsCompetitorRecord> records ) => 
            {
                return UpdateRaceRecords( records, eventKey );
            }, UpdateRecords );
        }
        #endregion
        #endregion
    }
}
