/*
 * GUI table of colour records, read through ColorRecord.Info and titled "Colors".
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class ColorTable : ScriptableObjectGUITable<ColorRecord, ColorRecord.Info>
    {
        protected override string GuiTableName { get { return "Colors"; } }
    }
}
