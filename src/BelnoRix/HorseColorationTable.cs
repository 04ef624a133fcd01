/*
 * Table with an atlas for horse coloration records, titled "Horse Coloration". Its Free runs the
 * base release, then calls Free on each record's Info.
 */
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class HorseColorationTable : ScriptableObjectGUITableWithAtlas<HorseColorationRecord, CompetitorColorationRecord.Info>
    {
        protected override string GuiTableName { get { return "Horse Coloration"; } }

        public override void Free()
        {
            base.Free();

            foreach (CompetitorColorationRecord.Info info in Data)
            {
                info.Free();
            }
        }
    }
}
