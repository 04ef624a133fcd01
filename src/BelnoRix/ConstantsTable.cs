/*
 * Plain table of constants records with no GUI title of its own.
 */
using System;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [Serializable]
    public sealed class ConstantsTable : ScriptableObjectTable<ConstantsRecord, ConstantsRecord.Info>
    {
    }
}
