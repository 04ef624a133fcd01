/*
 * Table of horse-racing competitor records that merges incoming records into the stored ones
 * rather than replacing them outright. The merge goes through AppendRecordsSync, with UpdateRecord
 * as the per-record step and a fixed comparer for ordering. A per-event load first stamps the
 * event key onto every loaded record.
 */
using System.Collections.Generic;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class HorseCompetitorTable: SerializableScriptableObjectTable<HorseCompetitorRecord, HorseCompetitorRecord.Info>, ISportEventDataSerializable
    {
        #region Fields
        // must be same as default comparer for Linq OrderBy()
        private IComparer<HorseCompetitorRecord.Info> updatedComparer = new HorseCompetitorRecord.UpdatedComparer();
        #endregion

        #region Constructors
        public HorseCompetitorTable()
        {
        }
        #endregion

        #region Properties
        protected override string GuiTableName
        {
            get { return "Horse Competitors"; }
        }
        #endregion

        #region Methods

        #region SerializableScriptableObjectTable implementation
        protected override void UpdateRecords( IEnumerable<HorseCompetitorRecord> records )
        {
            // UpdateRecord is handed over as the merge callback, so a matched pair is merged
            // through HorseCompetitorRecord.Update.
            AppendRecordsSync( records, UpdateRecord, 1000, 500, updatedComparer );
        }

        /// <summary>
        /// Skips the merge when either side is null and ignores the bool returned by Update, so a
        /// failed merge goes unreported here.
        /// </summary>
        private void UpdateRecord( HorseCompetitorRecord targetRecord, HorseCompetitorRecord sourceRecord )
        {
            if( ( targetRecord != null ) && ( sourceRecord != null ) )
            {
                targetRecord.Update( sourceRecord );
            }
        }

        /// <summary>
        /// Points every record at the given event; a null key or list makes this a no-op. It
        /// returns true in every case, so this step never reports failure.
        /// </summary>
        private bool UpdateRaceRecords( IList<HorseCompetitorRecord> records, ISportEventKey eventKey )
        {
            if( ( eventKey != null ) && ( records != null ) )
            {
                foreach( HorseCompetitorRecord currRecord in records )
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
            // The lambda captures eventKey, so the generic Load can run the per-event stamping
            // without taking the key itself. The other arguments are the table's own update and
            // temp-record hooks.
            return this.Load( serializer, serializer, UpdateTempRecords, UpdateRecord, LoadTempRecord, ( IList<HorseCompetitorRecord> records ) => 
            {
                return UpdateRaceRecords( records, eventKey );
            }, UpdateRecords );
        }
        #endregion
        #endregion
    }
}
