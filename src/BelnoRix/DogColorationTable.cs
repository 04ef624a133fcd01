/*
 * GUI table with an atlas for dog coloration records, titled "Dog Coloration".
 */
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class DogColorationTable : ScriptableObjectGUITableWithAtlas<DogColorationRecord, CompetitorColorationRecord.Info>
    {
        protected override string GuiTableName { get { return "Dog Coloration"; } }
    }
}
