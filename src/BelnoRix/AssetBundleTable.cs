/*
 * Table of asset bundle records, serializable as a whole and titled "Asset Bundles".
 */
using UnityEngine;
using UnityLibrary.Tables;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public sealed class AssetBundleTable : SerializableScriptableObjectTable<AssetBundleRecord, AssetBundleRecord.Info>
    {
        protected override string GuiTableName { get { return "Asset Bundles"; } }
    }
}
