/*
 * GUI table of bet type records, read through NamedRecord.Info and titled "BetTypes".
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class BetTypeTable : ScriptableObjectGUITable<BetTypeRecord, NamedRecord.Info>
    {
        protected override string GuiTableName { get { return "BetTypes"; } }
    }
}
