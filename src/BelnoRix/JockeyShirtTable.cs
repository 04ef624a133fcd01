/*
 * Table with an atlas for jockey shirt records, titled "Jockey Shirts". Its Free runs the base
 * release, then frees every record's four mask textures through its Info.
 */
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class JockeyShirtTable : ScriptableObjectGUITableWithAtlas<JockeyShirtRecord, JockeyShirtRecord.Info>
    {
        protected override string GuiTableName { get { return "Jockey Shirts"; } }

        public override void Free()
        {
            base.Free();

            foreach (JockeyShirtRecord.Info info in Data)
            {
                info.Free();
            }
        }
    }
}
