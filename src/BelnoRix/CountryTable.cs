/*
 * Table of country records with an atlas, titled "Countries". Its Free runs the base release
 * first, then calls Free on each record's Info to release the textures.
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class CountryTable : ScriptableObjectGUITableWithAtlas<CountryRecord, CountryRecord.Info>
    {
        protected override string GuiTableName { get { return "Countries"; } }

        public override void Free()
        {
            base.Free();

            foreach (CountryRecord.Info info in Data)
            {
                info.Free();
            }
        }
    }
}
