/*
 * Table of JackpotEventRecord entries that inherits all storage and serialization and only sets
 * the debug GUI title "Jackpot Events".
 */
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class JackpotEventTable: SerializableScriptableObjectTable<JackpotEventRecord, JackpotEventRecord.Info>
    {
        #region Constructors
        public JackpotEventTable()
        {
        }
        #endregion
        
        #region Properties
        protected override string GuiTableName
        {
            get { return "Jackpot Events"; }
        }
        #endregion
    }
}
