/*
 * GUI table with an atlas for jumps horse coloration records, titled "Jumps Horse Coloration".
 */
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class JumpsHorseColorationTable : ScriptableObjectGUITableWithAtlas<JumpsHorseColorationRecord, CompetitorColorationRecord.Info>
    {
        protected override string GuiTableName { get { return "Jumps Horse Coloration"; } }
    }
}
