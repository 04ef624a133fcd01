/*
 * GUI table of breed records, read through BreedRecord.Info and titled "Breeds".
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class BreedTable : ScriptableObjectGUITable<BreedRecord, BreedRecord.Info>
    {
        protected override string GuiTableName { get { return "Breeds"; } }
    }
}
