/*
 * GUI table of player status records, read through NamedRecord.Info and titled "PlayerStatuses".
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class PlayerStatusTable : ScriptableObjectGUITable<PlayerStatusRecord, NamedRecord.Info>
    {
        protected override string GuiTableName { get { return "PlayerStatuses"; } }
    }
}
