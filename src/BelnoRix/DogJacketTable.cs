/*
 * GUI table with an atlas for dog jacket records, titled "Dog Jackets".
 */
using UnityLibrary.Tables;

namespace BelnoRix
{
    public sealed class DogJacketTable : ScriptableObjectGUITableWithAtlas<DogJacketRecord, DogJacketRecord.Info>
    {
        protected override string GuiTableName { get { return "Dog Jackets"; } }
    }
}
