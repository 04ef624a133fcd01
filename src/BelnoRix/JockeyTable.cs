/*
 * Table of JockeyRecord entries exposed through the shared PersonRecord.Info view and titled
 * "Jockeys" in the debug GUI.
 */
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class JockeyTable: SerializableScriptableObjectTable<JockeyRecord, PersonRecord.Info>
    {
        #region Constructors
        public JockeyTable()
        {
        }
        #endregion

        #region Properties
        protected override string GuiTableName
        {
            get { return "Jockeys"; }
        }
        #endregion
    }
}
