using System;
using UnityEngine;
using UnityLibrary.AssetBundles;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// A table field naming an asset in the AssetBundleKey bundle; Object loads it on first use
	/// (once the bundle is loaded) and Free drops it.
	/// </summary>
	[Serializable]
	public abstract class AssetBundleResourcedObjectBase<T> where T : UnityEngine.Object
	{
		[SerializeField]
		private string assetName = string.Empty;
		[NonSerialized]
		private T asset;

		protected abstract string AssetBundleKey { get; }

		public T Object
		{
			get
			{
				if (asset == null && !string.IsNullOrEmpty(assetName))
				{
					var bundle = AssetBundlesManager.Instance.GetAssetBundle(AssetBundleKey);
					if (bundle != null)
					{
						asset = bundle.LoadAsset<T>(assetName);
					}
				}
				return asset;
			}
		}

		public void Free()
		{
			asset = null;
		}
	}

	/// <summary>
	/// A table field holding an asset instance directly.
	/// </summary>
	[Serializable]
	public abstract class InstanceObjectBase<T> where T : UnityEngine.Object
	{
		[SerializeField]
		private T instance;

		public T Object
		{
			get { return instance; }
		}
	}
}
