/*
 * Holds the coin packs and, on update, copies coin count and sale from incoming records into the
 * existing records at the same position.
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
    [Serializable]
    public sealed class CoinPackTable : SerializableScriptableObjectTable<CoinPackRecord, CoinPackRecord.Info>
    {
        protected override string GuiTableName { get { return "Coin Packs"; } }

        protected override void UpdateRecords(IEnumerable<CoinPackRecord> records)
        {
            // Pairs records by index up to the shorter of the two lists; extra incoming records
            // are not added, and a null on either side is skipped.
            for (int i = 0; (i < records.Count()) && (i < Records.Count()); i++)
            {
                if (records.ElementAtOrDefault(i) != null)
                {
                    CoinPackRecord record = Records.ElementAt(i);
                    if (record != null)
                        record.Load(records.ElementAtOrDefault(i));
                }
            }   
        }
    }
}
