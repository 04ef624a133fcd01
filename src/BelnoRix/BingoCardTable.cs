/*
 * Builds the bingo card table from a serialized array, nine elements per card, and rewrites card
 * contents so that events reported as closed drop out of the cards. CloseSportEvents records
 * closed keys and still-used keys, stamps the time and at once reshuffles the records already
 * held. Every later reload repeats that reshuffle on the fresh records until thirty seconds pass
 * without a new closed or used key. After that, both lists are dropped and the loaded data is kept
 * as it is. Clear and ResetClosedSportEvents empty both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Serialization;
using System.Collections;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class BingoCardTable : ReadSerializableScriptableObjectTable<BingoCardRecord, BingoCardRecord.Info>
    {
        const int CloseSportEventsUpdateMaxDuration = 30; // in seconds

        /// <summary>
        /// Keys of closed events; any slot holding one is refilled with the next open key.
        /// </summary>
        List<ISportEventKey> closedSportEventKeys = new List<ISportEventKey>();
        /// <summary>
        /// Keys that keep their slot unless they are also closed; the list is replaced on each
        /// CloseSportEvents call.
        /// </summary>
        List<ISportEventKey> usedSportEventKeys = new List<ISportEventKey>();

        /// <summary>
        /// Time of the last addition to either list, measured against
        /// CloseSportEventsUpdateMaxDuration to expire them.
        /// </summary>
        DateTime closedSportEventsUpdateTime = DateTime.MinValue;


        protected override string GuiTableName { get { return "Bingo Cards"; } }

        private void UpdateRecord(BingoCardRecord targetRecord, BingoCardRecord sourceRecord)
        {
            if (targetRecord != null && sourceRecord != null)
                targetRecord.Update(sourceRecord.InfoData);
        }

        protected override void UpdateRecords(IEnumerable<BingoCardRecord> records)
        {
            UpdateAllRecordsSync(records, UpdateRecord);
        }

        protected override bool UpdateTempRecords(IReadDataSerializer serializer, UpdateRecordDelegate updateRecordDelegate, LoadRecordDelegate loadRecordDelegate, ref IList<BingoCardRecord> tempRecords)
        {
            int length = serializer.ArrayLength;
            // Integer division drops a trailing partial card: 20 elements give two cards, and the
            // last two elements are not read.
            int count = length/9;
            tempRecords = new List<BingoCardRecord>(count);

            for (int i = 0; i < count; i++)
            {
                BingoCardRecord record = new BingoCardRecord();
                // One failing card stops the load, and the method reports failure for the whole
                // batch.
                if (!record.Load(serializer, i))
                    return false;
                tempRecords.Add(record);
            }

            if (closedSportEventKeys.Count() > 0)
            {
                // The lists expire thirty seconds after their last change; until then each fresh
                // load is filtered again, so a reload does not bring closed events back into the
                // cards.
                if ((DateTime.UtcNow - closedSportEventsUpdateTime).TotalSeconds > CloseSportEventsUpdateMaxDuration)
                    ResetClosedSportEvents();
                else
                    RemoveClosedSportEvents(tempRecords);
            }

            return true;
        }

        public void Clear()
        {
            base.Clear();

            ResetClosedSportEvents();

            // Records the clear as the latest load time and frame.
            lastLoadTime = Time.realtimeSinceStartup;
            lastLoadFrameCount = Time.frameCount;
        }

        private void RemoveClosedSportEvents(IEnumerable<BingoCardRecord> tempRecords)
        {
            if (closedSportEventKeys.Count() > 0)
            {
                // Flattens all cards in order, so position i*9+j holds card i's slot j.
                List<SportEventKey> eventKeys = tempRecords.SelectMany(el => el.SportEventKeys).ToList();
                // Open keys exclude used keys as well, so a used key is never placed into a second
                // slot.
                List<SportEventKey> openSportEvents = eventKeys.Where(e => !closedSportEventKeys.Contains(e) && !usedSportEventKeys.Contains(e)).ToList();

                // A used key that is not closed stays in its position; every other position takes
                // the next open key in order, and null once they run out. Example: one card
                // A,B,C,D with B closed gives open A,C,D, and the walk yields A,C,D,null;
                // UpdateSportEventKeys then turns null into InvalidKey.
                if (eventKeys.Count() != openSportEvents.Count())
                {
                    List<SportEventKey> newEventKeys = new List<SportEventKey>();
                    int openEventsCntr = 0;
                    foreach (SportEventKey key in eventKeys)
                    {
                        if (usedSportEventKeys.Contains(key) && !closedSportEventKeys.Contains(key))
                            newEventKeys.Add(key);
                        else
                            newEventKeys.Add(openEventsCntr < openSportEvents.Count() ? openSportEvents[openEventsCntr++] : null);
                    }

                    for (int i = 0; i < tempRecords.Count(); i++)
                    {
                        BingoCardRecord record = tempRecords.ElementAt(i);
                        // Each card takes its own nine-key slice. A shorter tail goes to the card
                        // it reaches, and cards beyond the list are set entirely to InvalidKey.
                        if (newEventKeys.Count() >= (i + 1) * 9)
                            record.UpdateSportEventKeys(newEventKeys.GetRange(i * 9, 9));
                        else if (newEventKeys.Count() > (i * 9) )
                            record.UpdateSportEventKeys(newEventKeys.Skip(i * 9));
                        else
                            record.UpdateSportEventKeys(null);
                    }
                }
            }
        }

        public bool CloseSportEvents(IEnumerable<ISportEventKey> sportEventKeys, IEnumerable<ISportEventKey> usedSportEventKeys, bool emitChanged = true)
        {
            // Null or empty input changes nothing and returns false, so the used list and the
            // timestamp are kept.
            if (sportEventKeys == null || !sportEventKeys.Any())
                return false;

            foreach (ISportEventKey key in sportEventKeys)
            {
                if (!closedSportEventKeys.Contains(key))
                {
                    closedSportEventKeys.Add(key);
                    closedSportEventsUpdateTime = DateTime.UtcNow;
                }
            }

            // The used list is replaced rather than merged, so passing null for it leaves it
            // empty.
            this.usedSportEventKeys.Clear();
            if (usedSportEventKeys != null)
            {
                foreach (ISportEventKey key in usedSportEventKeys)
                {
                    if (!this.usedSportEventKeys.Contains(key))
                    {
                        this.usedSportEventKeys.Add(key);
                        closedSportEventsUpdateTime = DateTime.UtcNow;
                    }
                }
            }

            // Applies the lists to the records already held, not only to the next load.
            RemoveClosedSportEvents(Records);

            lastLoadTime = Time.realtimeSinceStartup;
            lastLoadFrameCount = Time.frameCount;

            // When emitChanged is false, this call does not notify listeners.
            if (emitChanged)
                EmitChanged();

            return true;
        }

        public void ResetClosedSportEvents()
        {
            closedSportEventKeys.Clear();
            usedSportEventKeys.Clear();

            closedSportEventsUpdateTime = DateTime.UtcNow;
        }

    }
}
