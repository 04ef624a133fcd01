/*
 * Loads a scene that may need asset bundles: a public LoadLevel checks the request, keeps the
 * bundle keys in a static field and passes the scene name to the protected LoadLevel, which
 * cancels any running download before calling the base loader. Start later reads the static
 * sceneName and the stored keys, clears both so a following Start does not repeat the request,
 * downloads the bundles and then loads that scene or falls back to defaultSceneName. Because the
 * keys are static they outlive any single loader instance. StopLoading and the download callback
 * share currentTransaction, and clearing it turns a late callback into a no-op.
 */
using System.Linq;
using UnityEngine;
using UnityLibrary.AssetBundles;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

namespace UnityLibrary.Debugging
{
    public abstract class AssetBundleSceneLoader : BelnoRix.SceneLoader
    {
        /// <summary>
        /// Pending keys for the next Start; null or empty means Start just defers to the base
        /// class.
        /// </summary>
        private static string[] assetBundleKeys = null;

        /// <summary>
        /// The running download, null when idle; the completion callback acts only while this is
        /// still set.
        /// </summary>
        protected IDownloadTransaction currentTransaction;

        protected float DownloadProgress
        {
            // Reports 0 when no download is running.
            get { return this.currentTransaction != null ? this.currentTransaction.Progress : 0f; }
        }

        protected bool DownloadInProgress
        {
            get { return this.currentTransaction != null && !this.currentTransaction.IsDone; }
        }

        public bool LoadLevel(string sceneName, string[] assetBundleKeys)
        {
            // A missing scene name or an empty key list is rejected before loading is flagged.
            if (string.IsNullOrEmpty(sceneName) || assetBundleKeys == null || !assetBundleKeys.Any())
            {
                return false;
            }

            this.loading = true;

            var assetbundleString = string.Join("', '", assetBundleKeys);
            Debug.Log(string.Format("Loading '{0}' asset bundle scene with '{1}' keys...", sceneName, assetbundleString));

            // A scene that can already be loaded skips the key check; otherwise every key must be
            // known to AssetBundlesManager, and a single unknown key aborts with loading reset.
            var canLoadLevel = Application.CanStreamedLevelBeLoaded(sceneName);
            if (!canLoadLevel)
            {
                if (assetBundleKeys.Any(k => !AssetBundlesManager.Instance.ContainsAssetBundle(k)))
                {
                    Debug.LogWarningFormat("AssetBundleSceneLoader failed to load '{0}' scene due to AssetBundlesManager does not contains AssetBundles with '{1}' keys", sceneName, assetbundleString);
                    this.loading = false;
                    return false;
                }
            }

            // Stored for Start to consume; the bundles are downloaded there, not here.
            AssetBundleSceneLoader.assetBundleKeys = assetBundleKeys;

            // Goes through the override below, which clears any running download before the base
            // loader runs.
            return this.LoadLevel(sceneName, false);
        }

        public bool LoadLevel(string sceneName, string assetBundleKey)
        {
            this.loading = true;

            Debug.Log(string.Format("Loading '{0}' asset bundle scene with '{1}' key...", sceneName, assetBundleKey));

            var canLoadLevel = Application.CanStreamedLevelBeLoaded(sceneName);
            if (!canLoadLevel)
            {
                if (!AssetBundlesManager.Instance.ContainsAssetBundle(assetBundleKey))
                {
                    Debug.LogWarningFormat("AssetBundleSceneLoader failed to load '{0}' scene due to AssetBundlesManager does not contains AssetBundle with '{1}' key", sceneName, assetBundleKey);
                    this.loading = false;
                    return false;
                }
            }

            // Wrapped in a one-element array so Start handles both overloads the same way.
            AssetBundleSceneLoader.assetBundleKeys = new string[] { assetBundleKey };

            return this.LoadLevel(sceneName, false);
        }

        protected override void Awake()
        {
            // Checked at warning level because Start falls back to defaultSceneName when the
            // download yields no bundles.
            this.Check("defaultSceneName", this.defaultSceneName != null, LogType.Warning);

            base.Awake();
        }

        protected override void Start()
        {
            if (!string.IsNullOrEmpty(AssetBundleSceneLoader.sceneName) && AssetBundleSceneLoader.assetBundleKeys != null && AssetBundleSceneLoader.assetBundleKeys.Any())
            {
                this.loading = true;

                // Here a missing bundle only logs a warning; unlike LoadLevel, the download below
                // still starts.
                var canLoadLevel = Application.CanStreamedLevelBeLoaded(AssetBundleSceneLoader.sceneName);
                if (!canLoadLevel)
                {
                    if (AssetBundleSceneLoader.assetBundleKeys.Any(k => !AssetBundlesManager.Instance.ContainsAssetBundle(k)))
                    {
                        Debug.LogWarningFormat("AssetBundleSceneLoader failed to load '{0}' scene due to AssetBundlesManager does not contains AssetBundles with '{1}' keys", AssetBundleSceneLoader.sceneName, string.Join("', '", AssetBundleSceneLoader.assetBundleKeys));
                    }
                }

                // Copied into locals and cleared before base.Start, so the callback uses this
                // request and a later Start finds nothing pending.
                var sceneName = AssetBundleSceneLoader.sceneName;
                AssetBundleSceneLoader.sceneName = string.Empty;

                var assetBundleKeys = AssetBundleSceneLoader.assetBundleKeys;
                AssetBundleSceneLoader.assetBundleKeys = null;

                base.Start();

                this.UnloadAssets();

                this.currentTransaction = AssetBundlesManager.Instance.LoadAssetBundles(assetBundleKeys, ab =>
                {
                    // A null transaction means StopLoading ran for a new load or on destroy, so a
                    // late completion must not switch scenes.
                    if (this.currentTransaction != null)
                    {
                        this.currentTransaction = null;

                        // A non-empty result loads the requested scene; a null or empty one falls
                        // back to the default scene, and with no default nothing is loaded.
                        if (ab != null && ab.Any())
                        {
                            this.LoadByName(sceneName, false);
                        }
                        else if (!string.IsNullOrEmpty(this.defaultSceneName))
                        {
                            this.LoadByName(this.defaultSceneName, true);
                        }
                    }
                });
            }
            else
            {
                base.Start();
            }
        }

        private void OnDestroy()
        {
            // Cancels the download so its callback does nothing after this loader is destroyed.
            this.StopLoading();
        }

        protected override bool LoadLevel(string levelName, bool ifCanStreamedLevelBeLoaded)
        {
            this.StopLoading();

            return base.LoadLevel(levelName, ifCanStreamedLevelBeLoaded);
        }

        private void StopLoading()
        {
            if (this.currentTransaction == null)
            {
                return;
            }

            // The field is cleared before Clear is called, so any completion callback that arrives
            // afterwards finds null and skips loading.
            var transaction = this.currentTransaction;
            this.currentTransaction = null;

            if (transaction != null)
            {
                transaction.Clear();
            }
        }
    }
}
