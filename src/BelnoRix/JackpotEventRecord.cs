/*
 * Records one jackpot tied to a sport event: the event key, jackpot amount, payoff, start time,
 * event name and winner ids. The record id is derived from the key's CompositeIdHash both in the
 * keyed constructor and when a load commits, which keeps id and key in step. Save splits the start
 * time into a zero-padded date string and time string. Load parses that pair back and fails if it
 * does not parse. All read values are held aside and applied only by a transaction success
 * handler. UpdateGui looks up the race for the key and draws a one-line debug summary.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using BelnoRix.Networking;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [System.Serializable]
    public sealed class JackpotEventRecord: BaseNamedRecord<JackpotEventRecord, JackpotEventRecord.Info>, IDataSerializable, IGuiDebug
    {
        [System.Serializable]
        public new class Info: BaseNamedRecord<JackpotEventRecord, JackpotEventRecord.Info>.Info
        {
            #region Constructors
            public Info( JackpotEventRecord data ): base( data )
            {
            }
            #endregion
            
            #region Properties
            /// <summary>
            /// Returns the stored key instance, which is SportEventKey.InvalidKey until the keyed
            /// constructor or a committed Load sets it.
            /// </summary>
            public ISportEventKey Key
            {
                get { return record.key; }
            }
            
            public long JackpotAmount
            {
                get { return record.jackpotAmount; }
            }
            
            public long Payoff
            {
                get { return record.payoff; }
            }
            
            public DateTime StartTime
            {
                get { return record.startTime; }
            }
            
            public string EventName
            {
                get { return record.eventName; }
            }
            
            /// <summary>
            /// Returns the record's own array rather than a copy. It can be null when no winners
            /// were loaded.
            /// </summary>
            public string[] WinnersFbIDs
            {
                get { return record.winnersFbIDs; }
            }
            #endregion
        }

        #region Fields
        // json serialization names
        private const string SerializationName = "JackpotEventRecord";
        /// <summary>
        /// The key is stored under "eventID" and the event name under "raceCourse"; start date and
        /// start time use two separate keys.
        /// </summary>
        private const string KeyName = "eventID";
        private const string JackpotAmountName = "jackpotAmount";
        private const string PayoffName = "payoff";
        /// <summary>
        /// "winners" is read on load and written by Save, so the winner list survives a reload.
        /// </summary>
        private const string WinnersFbIDsName = "winners";
        private const string StartTimeName = "startTime";
        private const string StartDateName = "startDate";
        private const string EventNameName = "raceCourse";

        /// <summary>
        /// Defaults to InvalidKey until the keyed constructor or a committed Load replaces it.
        /// </summary>
        [SerializeField]
        private ISportEventKey key = SportEventKey.InvalidKey;
        [SerializeField]
        private long jackpotAmount;
        [SerializeField]
        private long payoff;
        [SerializeField]
        private string[] winnersFbIDs;
        /// <summary>
        /// Defaults to the UTC time at construction; a committed Load replaces it with the parsed
        /// date and time.
        /// </summary>
        [SerializeField]
        private DateTime startTime = DateTime.UtcNow;

        [SerializeField]
        private string eventName = string.Empty;

        /// <summary>
        /// The width is replaced after each draw; the height stays 20.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2( 300, 20 );
        #endregion
        
        #region Constructors
        public JackpotEventRecord()
        {
            info = new JackpotEventRecord.Info( this );
        }

        /// <summary>
        /// id becomes the key's CompositeIdHash, or -1 when key is null. Payoff, winners and event
        /// name keep their defaults.
        /// </summary>
        public JackpotEventRecord( ISportEventKey key, long jackpotAmount, DateTime startTime )
        {
            this.key = key;
            this.id = ( key != null ) ? key.CompositeIdHash : -1;
            this.jackpotAmount = jackpotAmount;            
            this.startTime = startTime;
            
            info = new JackpotEventRecord.Info( this );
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
            return DataSerializableHelper.Save( serializer, SerializationName, ( s ) =>
            {
                bool success = true;
                DataSerializableHelper.WriteToSerializer( serializer, KeyName, key, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, JackpotAmountName, jackpotAmount, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, PayoffName, payoff, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, WinnersFbIDsName, winnersFbIDs, ref success );
                DataSerializableHelper.WriteToSerializer( serializer, EventNameName, eventName, ref success );
                
                int date, time;
                // DateTimeToIntPair splits startTime into two ints, which are then written as
                // strings padded to 8 and 4 digits; for example, a time value of 5 is written as
                // "0005".
                DataSerializableHelper.DateTimeToIntPair( startTime, out date, out time );
                
                DataSerializableHelper.WriteToSerializer( serializer, StartDateName, date.ToString( "00000000" ), ref success );
                DataSerializableHelper.WriteToSerializer( serializer, StartTimeName, time.ToString( "0000" ), ref success );
                return success;
            } );
        }
        
        // auxiliary temporary fields; used to be commited on success of transaction
        bool IReadDataSerializable.Load( IReadDataSerializer serializer )
        {
            return DataSerializableHelper.Load( serializer, SerializationName, ( s ) =>
            {
                bool loadSubsequently = true;
                // The key is read as a SportEventKeyDTO and is turned into a SportEventKey only at
                // commit.
                SportEventKeyDTO temp_keyDTO = DataSerializableHelper.ReadFromSerializer<SportEventKeyDTO>( serializer, KeyName, ref loadSubsequently, false );
                
                string temp_eventName = DataSerializableHelper.ReadStringFromSerializer( serializer, EventNameName, ref loadSubsequently, true );
                
                string temp_startDate = DataSerializableHelper.ReadStringFromSerializer( serializer, StartDateName, ref loadSubsequently, true );
                string temp_startTime = DataSerializableHelper.ReadStringFromSerializer( serializer, StartTimeName, ref loadSubsequently, true );
                
                DateTime temp_startDateTime = DateTime.UtcNow;
                // Parsing is skipped once an earlier read has failed. A failed parse sets
                // loadSubsequently to false, so the UtcNow placeholder is never committed.
                if( loadSubsequently && !DataSerializableHelper.StringPairToDateTime( temp_startDate, temp_startTime, out temp_startDateTime ) )
                    loadSubsequently = false;
                
                // These calls are still made after an earlier failure, and each one carries
                // loadSubsequently by ref.
                long temp_jackpotAmount = DataSerializableHelper.ReadLongFromSerializer( serializer, JackpotAmountName, ref loadSubsequently, false );
                long temp_payoff = DataSerializableHelper.ReadLongFromSerializer( serializer, PayoffName, ref loadSubsequently, false );
                string[] temp_winnersFbIDs = DataSerializableHelper.ReadFromSerializer<string[]>( serializer, WinnersFbIDsName, ref loadSubsequently, false );
                
                if( loadSubsequently )
                    loadSubsequently = serializer.AddTrSuccessHandler( () => // only success possible, lambda
                    {
                        // The id is recomputed from the new key, as in the keyed constructor, so a
                        // loaded record's id matches its key.
                        key = new SportEventKey( temp_keyDTO );
                        id = key.CompositeIdHash;
                        eventName = temp_eventName;
                        startTime = temp_startDateTime;
                        jackpotAmount = temp_jackpotAmount;
                        payoff = temp_payoff;
                        winnersFbIDs = temp_winnersFbIDs;
                    } );
                    
                return loadSubsequently;
            } );
        }
        #endregion
        #endregion
        
        #region IGuiDebug implementation
        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }
        
        void IGuiDebug.UpdateGui( Rect viewport )
        {
            // Looks up the race by key; a null result prints "---".
            IRaceInfo sportEvent = TablesManager.Instance.GetRecord<IRaceInfo>( key );

            GUIContent content = new GUIContent();                        
            // An empty event name prints "---", and the event type appears both as a number and as
            // a name. Winners appear as a count followed by quoted ids: ids a and b print
            // winnersFbIDs[2] = '['a', 'b']', while a null or empty array prints count 0 and empty
            // brackets.
            content.text = string.Format( "'{0}'>{1}) sportEvent('{2}') = '{3}'; sportEventName = '{4}'; sportEventType({5}) = '{6}'; jackpotAmount = {7}; payoff = {8}; winnersFbIDs[{9}] = '[{10}]'; ",
                key, id, 
                key,
                ( sportEvent != null ) ? sportEvent.NameTimed : "---",
                ( !string.IsNullOrEmpty( eventName ) ) ? eventName : "---",
                ( int )key.EventType, 
                key.EventType,
                jackpotAmount, payoff,
                ( winnersFbIDs != null ) ? winnersFbIDs.Length : 0,
                ( ( winnersFbIDs != null ) && ( winnersFbIDs.Length > 0 ) ) ? string.Format( "'{0}'", string.Join( "', '", winnersFbIDs ) ) : string.Empty );
            
            guiSizeHint.x = Mathf.CeilToInt( GUI.skin.label.CalcSize( content ).x );
            GUI.Label( viewport, content.text );
        }
        #endregion
    }
}
