/*
 * GUI table with an atlas for ground records, titled "Grounds".
 */
using System;
using UnityEngine;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class GroundTable : ScriptableObjectGUITableWithAtlas<GroundRecord, GroundRecord.Info>
    {
        protected override string GuiTableName { get { return "Grounds"; } }
    }
}
