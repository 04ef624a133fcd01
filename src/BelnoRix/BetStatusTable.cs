/*
 * GUI table of bet status records, read through NamedRecord.Info and titled "BetStatuses".
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class BetStatusTable : ScriptableObjectGUITable<BetStatusRecord, NamedRecord.Info>
    {
        protected override string GuiTableName { get { return "BetStatuses"; } }
    }
}
