/*
 * Table of HorseRecord entries that inherits all storage and serialization and only sets the debug
 * GUI title "Horses".
 */
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class HorseTable: SerializableScriptableObjectTable<HorseRecord, HorseRecord.Info>
    {
        #region Constructors
        public HorseTable()
        {
        }
        #endregion

        #region Properties
        protected override string GuiTableName
        {
            get { return "Horses"; }
        }
        #endregion
    }
}
