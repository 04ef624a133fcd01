using UnityEngine;
using UnityLibrary.AssetBundles;

namespace UnityLibrary.Helpers
{
	/// <summary>
	/// A component whose asset (CurrentAsset) is not kept in the scene: Awake loads the named
	/// asset from its asset bundle and assigns it.
	/// </summary>
	public abstract class AssetBundleResourcedComponent<T> : MonoBehaviour where T : UnityEngine.Object
	{
		[SerializeField]
		private string assetBundleKey = string.Empty;
		[SerializeField]
		private string assetName = string.Empty;

		protected abstract T CurrentAsset { get; set; }

		protected virtual void Awake()
		{
			if (string.IsNullOrEmpty(assetBundleKey) || string.IsNullOrEmpty(assetName))
			{
				return;
			}
			AssetBundlesManager.Instance.LoadAssetBundle(assetBundleKey, bundle =>
			{
				if (this != null && bundle != null)
				{
					CurrentAsset = bundle.LoadAsset<T>(assetName);
				}
			});
		}
	}
}
