/*
 * Keeps a registry of asset bundles by key, each entry holding a URL, a version and an optional
 * group, and loads them through one static cached HTTP downloader, either into memory or only into
 * the disk cache. A caller's LoadAssetBundle or LoadAssetBundles makes an entry the current one.
 * While nothing is current, nothing is being preloaded and no bundle is held in memory, the
 * manager downloads the first eligible bundle from an ordered preload list into the cache, one at
 * a time. Entries report loading, loaded and unloaded events back to the manager, which then
 * clears its references and starts the next preload. LoadAssetBundles chains single loads behind
 * an aggregate transaction, and both the manager and each entry draw an immediate-mode debug
 * panel.
 */
namespace UnityLibrary.AssetBundles
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityLibrary.Additions;
	using UnityLibrary.Debuging;
	using UnityLibrary.Helpers;
	using UnityLibrary.Network;
	using DebugManager = global::DebugManager;

	public class AssetBundlesManager : IAssetBundlesManager, IGuiDebug
	{
		public AssetBundlesManager()
		{
		}

		/// <summary>
		/// True once Instance has been read; reading this property does not create the manager.
		/// </summary>
		public static bool IsInitialized
		{
			get { return instance != null; }
		}

		public static IAssetBundlesManager Instance
		{
			get
			{
				// The instance is created lazily, and the one-time setup below runs only on that
				// first access.
				if (instance == null)
				{
					instance = new AssetBundlesManager();

					// A PlayerPrefs flag makes the Unity cache wipe run only while the flag is
					// still 0, so later launches skip it.
					if (PlayerPrefsManager.GetInt("isWwwCacheCleared", 0) == 0)
					{
						Caching.CleanCache();
						PlayerPrefsManager.SetInt("isWwwCacheCleared", 1);
						PlayerPrefsManager.Save();
					}

					// 200 * MB is 200 * 1,048,576 = 209,715,200 bytes of disk for the downloader.
					downloader.MaxDiskSpace = (long)(200 * MB);

					const int defaultIsPreloadingEnabled = 1; // do not change it, change via runtime cheat menu
					// Outside debug builds preloading is on whatever the stored preference says;
					// in debug builds the preference (default 1) decides; on either web player
					// platform it is off.
					isPreloadingEnabled = (!DebugManager.IsDebugBuild || PlayerPrefsManager.GetInt(PreloadingEnabledName, defaultIsPreloadingEnabled) > 0) && Application.platform != RuntimePlatform.OSXWebPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer;
					// Preloading over a carrier data network can be on only in debug builds with
					// the preference set.
					isPreloadingEnabledViaCarrierDataNetwork = DebugManager.IsDebugBuild && PlayerPrefsManager.GetInt(CarrierDataNetworkPreloadingName, 0) > 0;
				}

				return instance;
			}
		}

		public bool IsPreloadingEnabledViaCarrierDataNetwork
		{
			get
			{
				return isPreloadingEnabledViaCarrierDataNetwork;
			}

			private set
			{
				// Release builds ignore changes, so the flag keeps the false value set in
				// Instance.
				if (!DebugManager.IsDebugBuild)
					return;

				// An unchanged value skips the PlayerPrefs write and the preloading refresh.
				if (value == isPreloadingEnabledViaCarrierDataNetwork)
					return;

				isPreloadingEnabledViaCarrierDataNetwork = value;

				PlayerPrefsManager.SetInt(CarrierDataNetworkPreloadingName, value ? 1 : 0);
				PlayerPrefsManager.Save();

				UpdateAssetBundlesPreloading();
			}
		}

		public bool IsPreloadingEnabled
		{
			get
			{
				return isPreloadingEnabled;
			}

			// Unlike the carrier flag, this setter persists and refreshes even for an unchanged
			// value and in release builds.
			private set
			{
				isPreloadingEnabled = value;

				PlayerPrefsManager.SetInt(PreloadingEnabledName, value ? 1 : 0);
				PlayerPrefsManager.Save();

				UpdateAssetBundlesPreloading();
			}
		}

		private bool IsPreloadingActive
		{
			// Preloading runs only when it is enabled, the connection is not a carrier network
			// unless carrier preloading is allowed, and the downloader reports its cache ready.
			get { return IsPreloadingEnabled && (IsPreloadingEnabledViaCarrierDataNetwork || Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork) && downloader.IsCachingReady; }
		}

		private Dictionary<string, AssetBundleData> AssetBundleDataDict
		{
			get
			{
				if (assetBundleDataDict == null)
				{
					assetBundleDataDict = new Dictionary<string, AssetBundleData>();
				}

				return assetBundleDataDict;
			}
		}

		private AssetBundleData GetAssetBundleData(string key)
		{
			AssetBundleData data;

			// Null or empty keys return null before reaching the dictionary, whose lookup throws
			// on a null key.
			if (!string.IsNullOrEmpty(key) && AssetBundleDataDict.TryGetValue(key, out data))
			{
				return data;
			}

			return null;
		}

		public bool ContainsAssetBundle(string key)
		{
			AssetBundleData data;

			if (!string.IsNullOrEmpty(key) && AssetBundleDataDict.TryGetValue(key, out data))
			{
				return true;
			}

			return false;
		}

		public bool IsAssetBundleCached(string key)
		{
			AssetBundleData data;

			if (string.IsNullOrEmpty(key) || !AssetBundleDataDict.TryGetValue(key, out data))
			{
				return false;
			}

			// Cached means the downloader holds this entry's exact URL and version, whether or not
			// the bundle is in memory.
			return data.IsCached;
		}

		public bool IsAssetBundleLoading(string key)
		{
			AssetBundleData data;

			if (string.IsNullOrEmpty(key) || !AssetBundleDataDict.TryGetValue(key, out data))
			{
				return false;
			}

			return data.IsLoading;
		}

		public IDownloadTransaction LoadAssetBundle(string key, Action<AssetBundle> onLoaded)
		{
			// Passing the field as the out argument makes the requested entry the current one,
			// which keeps background preloading paused while it is set.
			return LoadAssetBundle(key, onLoaded, out currentAssetBundle);
		}

		public AssetBundle GetAssetBundle(string key)
		{
			AssetBundleData data = GetAssetBundleData(key);

			return data != null ? data.AssetBundle : null;
		}

		public IDownloadTransaction LoadAssetBundles(IEnumerable<string> keys, Action<IEnumerable<AssetBundle>> onLoaded)
		{
			// Null, empty or all-blank key lists complete at once with a null result and no
			// transaction.
			if (keys == null || !keys.Any() || keys.All(string.IsNullOrEmpty))
			{
				EventSender.SendEvent(onLoaded, null);

				return null;
			}

			Transaction transaction = new Transaction();

			List<AssetBundleData> assetBundles = new List<AssetBundleData>();

			List<string> nKeys = keys.Where(k => !string.IsNullOrEmpty(k)).ToList();

			// Counting uncached keys up front lets the aggregate spread its progress over only the
			// bundles that need downloading; three keys with one already cached give a count of 2.
			IEnumerable<string> uncachedKeys = nKeys.Where(k => !IsAssetBundleCached(k));

			transaction.SetDownloadTransactionCount(uncachedKeys.Count());

			// The uncached keys are snapshotted here, so a key that becomes cached during the
			// chain still counts as a download when its turn comes.
			LoadAssetBundles(nKeys, onLoaded, assetBundles, uncachedKeys.ToList(), transaction);

			return transaction;
		}

		/// <summary>
		/// Takes and removes the first key, loads it, and from that load's callback recurses with
		/// the rest, adding each loaded entry to assetBundles. An empty list ends the chain and
		/// reports the collected bundles in order. An unknown key or a failed load unloads the
		/// bundles collected so far and reports an empty list.
		/// </summary>
		private void LoadAssetBundles(List<string> keys, Action<IEnumerable<AssetBundle>> onLoaded, List<AssetBundleData> assetBundles, IEnumerable<string> uncachedKeys, Transaction transaction)
		{
			if (keys == null || !keys.Any())
			{
				EventSender.SendEvent(onLoaded, assetBundles.Select(data => data.AssetBundle));

				return;
			}

			string key = keys.First();

			// The list is consumed in place, so each recursive call sees only the keys still to
			// load.
			keys.RemoveAt(0);

			AssetBundleData assetBundleData = GetAssetBundleData(key);

			if (assetBundleData == null)
			{
				foreach (AssetBundleData assetBundle in assetBundles)
				{
					Unload(assetBundle.Key);
				}

				EventSender.SendEvent(onLoaded, new List<AssetBundle>());

				return;
			}

			var downloadTransaction = LoadAssetBundle(key, bundle =>
			{
				// Success requires the callback's bundle to be the one the entry now holds;
				// anything else fails the whole batch.
				if (bundle != null && assetBundleData.AssetBundle == bundle)
				{
					assetBundles.Add(assetBundleData);

					LoadAssetBundles(keys, onLoaded, assetBundles, uncachedKeys, transaction);
				}
				else
				{
					foreach (AssetBundleData assetBundle in assetBundles)
					{
						Unload(assetBundle.Key);
					}

					EventSender.SendEvent(onLoaded, new List<AssetBundle>());
				}
			});

			// Each step replaces the aggregate's inner transaction; only keys that were uncached
			// at the start advance its download counter.
			transaction.SetDownloadTransaction(downloadTransaction, !uncachedKeys.Contains(key));
		}

		/// <summary>
		/// Assigns the entry to the out argument before the load starts, so the manager already
		/// sees it as current when the entry reports that loading began.
		/// </summary>
		private IDownloadTransaction LoadAssetBundle(string key, Action<AssetBundle> onLoaded, out AssetBundleData assetBundle)
		{
			AssetBundleData data = GetAssetBundleData(key);

			if (data == null)
			{
				Debug.LogWarningFormat("AssetBundlesManager failed to load asset bundle for '{0}' key because it is not defined", key);

				assetBundle = null;

				EventSender.SendEvent(onLoaded, null as AssetBundle);

				return null;
			}

			// Any background preload is stopped first. If it is this same entry, SilentUnload
			// drops its transaction without calling Clear and without asking for a new preload,
			// and the load below replaces it; otherwise Unload(true) stops it.
			if (preloadingAssetBundle != null)
			{
				AssetBundleData preloadingData = preloadingAssetBundle;

				preloadingAssetBundle = null;

				if (preloadingData == data)
				{
					preloadingData.SilentUnload(true);
				}
				else
				{
					preloadingData.Unload(true);
				}
			}

			assetBundle = data;

			return data.Load(onLoaded, true);
		}

		/// <summary>
		/// An existing key is updated in place, which unloads it if the URL or version changed; a
		/// new key gets an entry linked back to this manager. Only a null or empty key returns
		/// false.
		/// </summary>
		public bool AddAssetBundle(string key, string url, uint version, string group = null)
		{
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			AssetBundleData data = GetAssetBundleData(key);

			if (data != null)
			{
				data.Update(url, version);

				return true;
			}

			data = new AssetBundleData(key, url, version, this, group);
			AssetBundleDataDict.Add(key, data);

			return true;
		}

		public void RemoveAllExcept(string group, IEnumerable<string> usedKeys)
		{
			// An entry matches when its group equals the argument, or when the argument is null or
			// empty and the entry's group is not. Matching entries whose key is not in usedKeys
			// are removed, or every match when usedKeys is null.
			List<KeyValuePair<string, AssetBundleData>> removedData = AssetBundleDataDict.Where(p => (p.Value.Group == group || (string.IsNullOrEmpty(group) && !string.IsNullOrEmpty(p.Value.Group))) && (usedKeys == null || !usedKeys.Contains(p.Key))).ToList();

			foreach (KeyValuePair<string, AssetBundleData> pair in removedData)
			{
				// Unload(true) suppresses the per-entry preloading refresh; one refresh runs after
				// the loop instead.
				pair.Value.Unload(true);
				AssetBundleDataDict.Remove(pair.Key);
			}

			UpdateAssetBundlesPreloading();
		}

		public void UnloadAll()
		{
			if (assetBundleDataDict != null)
			{
				foreach (KeyValuePair<string, AssetBundleData> pair in assetBundleDataDict)
				{
					// Entries still loading are left running.
					if (!pair.Value.IsLoading)
					{
						pair.Value.Unload(true);
					}
				}
			}

			UpdateAssetBundlesPreloading();
		}

		public void Unload(string key)
		{
			AssetBundleData data;

			if (assetBundleDataDict != null && !string.IsNullOrEmpty(key) && assetBundleDataDict.TryGetValue(key, out data))
			{
				// isBreak false lets the manager start the next preload once this entry is
				// released.
				data.Unload(false);
			}
		}

		public void CleanCache()
		{
			UnloadAll();

			// Memory is released before the downloader cache is wiped; afterwards preloading can
			// restart from the top of the list.
			downloader.CleanCache();

			UpdateAssetBundlesPreloading();
		}

		/// <summary>
		/// Replaces the preload list. Its order is the preload priority, unknown keys are dropped
		/// and duplicates are kept.
		/// </summary>
		public void SetPreloadedAssetBundles(IEnumerable<string> keys)
		{
			preloadedAssetBundleDataList.Clear();

			if (keys != null)
			{
				foreach (string key in keys)
				{
					AssetBundleData data = GetAssetBundleData(key);

					if (data != null)
					{
						preloadedAssetBundleDataList.Add(data);
					}
				}
			}

			UpdateAssetBundlesPreloading();
		}

		public void SetRequiredAssetBundles(IEnumerable<string> keys)
		{
		}

		~AssetBundlesManager()
		{
			UnloadAll();
			assetBundleDataDict.Clear();
		}

		/// <summary>
		/// Starts at most one background download into the cache. If the current entry is the one
		/// being preloaded, it just stops counting as a preload; otherwise a current entry stops
		/// the preload. Nothing new starts while an entry is current or preloading, while any entry
		/// holds a bundle in memory, or while preloading is inactive.
		/// </summary>
		private void UpdateAssetBundlesPreloading(AssetBundleData currentPreloadingAssetBundle = null)
		{
			if (currentAssetBundle != null && preloadingAssetBundle != null && currentAssetBundle == preloadingAssetBundle)
			{
				preloadingAssetBundle = null;
			}
			else if (currentAssetBundle != null && preloadingAssetBundle != null)
			{
				preloadingAssetBundle.Unload(true);
			}

			if (currentAssetBundle != null || preloadingAssetBundle != null || AssetBundleDataDict.Values.Any(data => data.AssetBundle != null))
			{
				return;
			}

			if (!IsPreloadingActive)
			{
				return;
			}

			// Picks the first uncached preload entry whose last failure was more than
			// preloadingFailDelay seconds ago. An entry that failed 10 s ago waits 20 s more; one
			// that never failed has LastFailTime at DateTime.MinValue and qualifies.
			foreach (AssetBundleData preloadedData in preloadedAssetBundleDataList)
			{
				if (!preloadedData.IsCached)
				{
					if ((DateTime.UtcNow - preloadedData.LastFailTime).TotalSeconds > preloadingFailDelay)
					{
						// The field is set before Load because Load calls back into
						// OnAssetBundleLoading, and the non-null reference makes that nested
						// refresh return early instead of starting a second preload.
						preloadingAssetBundle = preloadedData;

						// false downloads to the cache only, without loading the bundle into
						// memory.
						preloadedData.Load(null, false);

						break;
					}
				}
			}
		}

		/// <summary>
		/// Passes the current entry and each preload entry that is cached to the downloader's
		/// MarkAsUsed, only while preloading is active.
		/// </summary>
		private void UpdateAssetBundlesUsage()
		{
			if (!IsPreloadingActive)
			{
				return;
			}

			// Several entries can finish in one frame; this guard limits the marking to one pass
			// per frame.
			if(lastUsageUpdateFrame == Time.frameCount)
			{
				return;
			}

			if (currentAssetBundle != null && currentAssetBundle.IsCached)
			{
				downloader.MarkAsUsed(currentAssetBundle.Url, currentAssetBundle.Version);
			}

			for (int i = preloadedAssetBundleDataList.Count() - 1; i >= 0; i--)
			{
				if (preloadedAssetBundleDataList[i].IsCached)
				{
					downloader.MarkAsUsed(preloadedAssetBundleDataList[i].Url, preloadedAssetBundleDataList[i].Version);
				}
			}

			lastUsageUpdateFrame = Time.frameCount;
		}

		/// <summary>
		/// Clears the manager's references to an unloaded entry. The current reference is kept
		/// while the entry still reports IsLoading. Unless isBreak is set, preloading is refreshed,
		/// but only for a null argument or an entry still in the dictionary.
		/// </summary>
		private void OnAssetBundleUnloaded(AssetBundleData assetBundleData, bool isBreak)
		{
			if (currentAssetBundle == assetBundleData)
			{
				if(currentAssetBundle != null && !currentAssetBundle.IsLoading)
				{
					currentAssetBundle = null;
				}
			}

			if (preloadingAssetBundle == assetBundleData)
			{
				preloadingAssetBundle = null;
			}

			if (!isBreak)
			{
				if (assetBundleData == null || assetBundleDataDict.ContainsValue(assetBundleData))
				 {
					UpdateAssetBundlesPreloading();
				}
			}
		}

		private void OnAssetBundleLoading(AssetBundleData assetBundleData)
		{
			UpdateAssetBundlesPreloading(assetBundleData);
		}

		/// <summary>
		/// Called when an entry's transfer finishes, whether it succeeded or failed.
		/// </summary>
		private void OnAssetBundleLoaded(AssetBundleData assetBundleData)
		{
			UpdateAssetBundlesUsage();

			if (assetBundleData != null)
			{
				// A finished preload only needs to stay in the cache, so it is unloaded, as is a
				// current entry whose bundle is null or destroyed under Unity's object bool test.
				// Unload(false) reaches OnAssetBundleUnloaded, which refreshes preloading while
				// the entry has a transaction, so returning avoids a second refresh.
				if (preloadingAssetBundle == assetBundleData
				 || (currentAssetBundle == assetBundleData && !assetBundleData.AssetBundle))
				{
					assetBundleData.Unload(false);

					return;
				}
			}		

			UpdateAssetBundlesPreloading();
		}

		/// <summary>
		/// Holds one registered bundle: its key, URL, version and group, the in-memory AssetBundle
		/// once loaded, and the transaction loading it. It reports loading, loaded and unloaded
		/// events to its manager.
		/// </summary>
		private class AssetBundleData : IGuiDebug
		{
			public AssetBundleData(string key, string url, uint version, AssetBundlesManager assetBundlesManager, string group)
			{
				assetBundle = null;

				this.key = key;
				this.assetBundlesManager = assetBundlesManager;
				this.group = group;

				// The url field starts as string.Empty, so this first Update stores values without
				// unloading anything.
				Update(url, version);
			}

			public string Key
			{
				get { return key; }
			}

			public IDownloadTransaction Transaction
			{
				get
				{
					return transaction;
				}
			}

			public string Url
			{
				get
				{
					return url;
				}
			}

			public uint Version
			{
				get
				{
					return version;
				}
			}

			public string Group
			{
				get
				{
					return group;
				}
			}

			public AssetBundle AssetBundle
			{
				get
				{
					return assetBundle;
				}
			}

			public DateTime LastFailTime
			{
				get
				{
					return lastFailTime;
				}
			}

			public bool IsCached
			{
				get
				{
					return downloader.IsVersionCached(url, version);
				}
			}

			public bool IsLoading
			{
				// Loading means there is no bundle yet and the transaction is neither done nor
				// failed, so a finished cache-only preload is not loading.
				get { return assetBundle == null && transaction != null && !transaction.IsDone && string.IsNullOrEmpty(transaction.Error); }
			}

			public float Progress
			{
				get
				{
					// A cached entry that is not in memory reports 1, which the GUI shows as
					// complete.
					if(assetBundle != null || IsCached)
					{
						return 1.0f;
					}

					if (transaction == null || !string.IsNullOrEmpty(transaction.Error))
					{
						return 0.0f;
					}

					return transaction.Progress;
				}
			}

			public void Update(string url, uint version)
			{
				if (!string.IsNullOrEmpty(this.url))
				{
					// A new URL or version unloads the old bundle, so the next Load fetches the
					// new one.
					if (this.url != url || this.version != version)
					{
						Unload(false);
					}
				}

				this.version = version;
				this.url = url;
			}

			public IDownloadTransaction Load(Action<AssetBundle> onLoaded, bool loadToRAM)
			{
				// The previous transaction is detached and unsubscribed before it is cleared, so
				// clearing it does not run OnTransactionCleared against this entry.
				if (transaction != null)
				{
					transaction.Cleared -= OnTransactionCleared;

					var downloadTransaction = transaction;
					transaction = null;

					downloadTransaction.Clear();
				}

				if (assetBundlesManager != null)
				{
					assetBundlesManager.OnAssetBundleLoading(this);
				}

				// transactionNumber is static, so it counts Load calls across all entries. Each
				// callback captures its own number and proceeds only if no later Load on any entry
				// has started and this entry still has a transaction.
				int trNum = ++transactionNumber;

				if (loadToRAM)
				{
					if (!IsLoading)
					{
						Log(string.Format("AssetBundlesManager started #{0} loading '{1}' asset bundle with '{2}' key...", transactionNumber, url, key));
					}
					else
					{
						Log(string.Format("AssetBundlesManager changed #{0} preloading to loading '{1}' asset bundle with '{2}' key...", transactionNumber, url, key));
					}

					transaction = downloader.LoadFromCacheOrDownload(url, version,
					loadedBundle =>
					{
						// The bundle is stored before that check, so even a superseded result
						// stays referenced and a later Unload releases it.
						if (loadedBundle != null)
						{
							assetBundle = loadedBundle;
						}

						if (transaction == null || trNum != transactionNumber)
							return;

						if (loadedBundle != null || transaction != null)
						{
							// If this load failed while an older bundle is held, the older one is
							// unloaded and the field becomes null.
							if (loadedBundle == null && assetBundle != null)
							{
								assetBundle.Unload(true);
							}

							assetBundle = loadedBundle;
						}

						// OnLoaded runs first, so the manager's bookkeeping is done by the time
						// the caller's callback fires.
						OnLoaded(loadedBundle != null, transaction, trNum);

						EventSender.SendEvent(onLoaded, assetBundle);
					}, 0);
				}
				else
				{
					if (!IsLoading)
					{
						Log(string.Format("AssetBundlesManager started #{0} preloading '{1}' asset bundle with '{2}' key...", transactionNumber, url, key));
					}
					else
					{
						Log(string.Format("AssetBundlesManager changed #{0} loading to preloading '{1}' asset bundle with '{2}' key...", transactionNumber, url, key));
					}

					// In cache-only mode the callback reports success as a bool, and assetBundle
					// is left as it was.
					transaction = downloader.DownloadToCache(url, version,
					ok =>
					{
						if (transaction == null || trNum != transactionNumber)
							return;

						OnLoaded(ok, transaction, trNum);

						EventSender.SendEvent(onLoaded, assetBundle);
					}, 0);
				}

				// Subscribing to Cleared lets an outside Clear on this transaction unload the
				// entry.
				transaction.Cleared += OnTransactionCleared;

				return transaction;
			}

			private void OnTransactionCleared(IDownloadTransaction transaction)
			{
				// Transactions this entry has already replaced or dropped are ignored.
				if (this.transaction == transaction)
				{
					Unload(false);
				}
			}

			private void OnLoaded(bool loaded, IDownloadTransaction transaction, int transactionNumber)
			{
				// "pre" marks log lines for the entry currently being preloaded.
				string preLabel = assetBundlesManager != null && assetBundlesManager.preloadingAssetBundle == this ? "pre" : string.Empty;

				// A mismatch means the entry's transaction was replaced or dropped after this
				// transfer started, so the result is only logged as stopped.
				if (this.transaction != null && this.transaction == transaction)
				{
					if (loaded)
					{
						// Resetting to DateTime.MinValue lifts any fail delay.
						lastFailTime = DateTime.MinValue;

						if (DebugManager.IsDebugMode)
						{
							if (assetBundle != null)
							{
								Debug.Log(EventSender.NormalizeMessage(string.Format("AssetBundlesManager #{0} {1}loaded '{2}' asset bundle with '{3}' key: '{4}'", transactionNumber, preLabel, url, key, string.Join("', '", assetBundle.GetAllAssetNames()))));
							}
							else
							{
								Debug.LogFormat("AssetBundlesManager #{0} {1}loaded '{2}' asset bundle with '{3}' key", transactionNumber, preLabel, url, key);
							}
						}
					}
					else
					{
						// Only a failed preload records a fail time, which holds back its retry
						// for preloadingFailDelay seconds; failed foreground loads are not
						// delayed.
						if (this == assetBundlesManager.preloadingAssetBundle)
						{
							lastFailTime = DateTime.UtcNow;
						}

						Debug.LogWarningFormat("AssetBundlesManager failed #{0} {1}loading '{2}' asset bundle with '{3}' key", transactionNumber, preLabel, url, key);
					}
				}
				else
				{
					Log(string.Format("AssetBundlesManager stopped #{0} {1}loading '{2}' asset bundle with '{3}' key", transactionNumber, preLabel, url, key));
				}

				if (assetBundlesManager != null)
				{
					assetBundlesManager.OnAssetBundleLoaded(this);
				}
			}

			public void Unload(bool isBreak)
			{
				Unload(isBreak, false);
			}

			public void SilentUnload(bool isBreak)
			{
				Unload(isBreak, true);
			}

			/// <summary>
			/// The transaction is detached first, so callbacks still pending from it find a null
			/// transaction and return. isSilent skips Clear and leaves the transfer itself alone;
			/// isBreak tells the manager not to start a new preload.
			/// </summary>
			public void Unload(bool isBreak, bool isSilent)
			{
				IDownloadTransaction loadingTransaction = transaction;
				transaction = null;

				if(loadingTransaction != null)
				{
					loadingTransaction.Cleared -= OnTransactionCleared;

					if(!isSilent)
					{
						loadingTransaction.Clear();
					}
				}

				if (assetBundle != null)
				{
					assetBundle.Unload(true);
				}

				assetBundle = null;

				// The manager is told only when a transaction was attached, so unloading an idle
				// entry leaves the manager's references as they are.
				if (assetBundlesManager != null && loadingTransaction != null)
				{
					assetBundlesManager.OnAssetBundleUnloaded(this, isBreak || (loadingTransaction == null));
				}
			}

			~AssetBundleData()
			{
				Unload(true);
				assetBundlesManager = null;
			}

			private const uint DefaultVersion = 0;

			[SerializeField]
			private uint version;
			[SerializeField] 
			private string key = "-1";
			[SerializeField]
			private string url = string.Empty;

			[SerializeField]
			private string group = string.Empty;

			private AssetBundle assetBundle;
			private IDownloadTransaction transaction;
			private AssetBundlesManager assetBundlesManager;

			private DateTime lastFailTime = DateTime.MinValue;

			private void Log(string message)
			{
				if (DebugManager.IsDebugMode)
				{
					Debug.Log(message);
				}
			}

			private static int transactionNumber = 0;

			/// <summary>
			/// UpdateGui overwrites this with the last drawn width and height, so the caller can
			/// lay out the next entry.
			/// </summary>
			private Vector2 guiSizeHint = new Vector2(300.0f, 20.0f);			
			Vector2 IGuiDebug.GuiSizeHint
			{
				get	{return guiSizeHint;}
			}

			/// <summary>
			/// Draws one row: a header with key, version and URL (bold italic when the entry is in
			/// the preload list), a button that loads it through the manager as current, an action
			/// button and a status area.
			/// </summary>
			void IGuiDebug.UpdateGui(Rect viewport)
			{
				GUI.BeginClip(viewport);

				float yOffset = 0.0f;
				TextAnchor prevAlignment = GUI.skin.label.alignment;
				GUI.skin.label.alignment = TextAnchor.UpperLeft;

				GUIContent label = new GUIContent();

				float maxWidth = 0;

				{
					bool prevWordWrap = GUI.skin.label.wordWrap;
					GUI.skin.label.wordWrap = false;

					if (assetBundlesManager.preloadedAssetBundleDataList.Contains(this))
					{
						GUI.skin.label.fontStyle = FontStyle.BoldAndItalic;
					}
					else
					{
						GUI.skin.label.fontStyle = FontStyle.Italic;
					}

					label.text = string.Format("'{0}': (v{1}) '{2}'", key, version, url);
					
					maxWidth = Mathf.Max(GUI.skin.label.CalcSize(label).x, maxWidth);

					GUI.Label(new Rect(0, yOffset, viewport.width, 20), label.text);
					yOffset += 20;

					GUI.skin.label.fontStyle = FontStyle.Normal;
					GUI.skin.label.wordWrap = prevWordWrap;
				}

				if (assetBundlesManager != null && GUI.Button(new Rect(20, yOffset, 25, 25), ">"))
				{
					assetBundlesManager.LoadAssetBundle(Key, null);
				}

				float leftOffset = 80;

				float progress = Progress;
				bool isLoading = IsLoading;
		
				label.text = "D";

				// The action button follows the state: U unloads a bundle in memory, X cancels a
				// load, L loads a cached bundle into memory, and D downloads to the cache only.
				if (assetBundle != null)
				{
					if (GUI.Button(new Rect(50, yOffset, 25, 25), "U"))
					{
						Unload(false);
					}
				}
				else if (isLoading)
				{
					if (GUI.Button(new Rect(50, yOffset, 25, 25), "X"))
					{
						Unload(false);
					}
				}
				else if (progress >= 1.0f)
				{
					if (GUI.Button(new Rect(50, yOffset, 25, 25), "L"))
					{
						Load(null, true);
					}
				}
				else
				{
					if (GUI.Button(new Rect(50, yOffset, 25, 25), label.text))
					{
						Load(null, false);
					}
				}

				// An error takes the place of the progress bar; otherwise a bar with Loading,
				// Preloading, Loaded or Cached appears once the entry is loading or complete.
				if (transaction != null && !string.IsNullOrEmpty(transaction.Error))
				{
					GUI.skin.label.alignment = TextAnchor.UpperLeft;

					Color prevErrorColor = GUI.color;
					GUI.color = Color.red;
					GUI.Label(new Rect(leftOffset + 5, yOffset, viewport.width - (leftOffset + 5), 25), transaction.Error);
					GUI.color = prevErrorColor;
				}
				else if (isLoading || progress >= 1.0f)
				{
					GUI.skin.label.alignment = TextAnchor.UpperLeft;
					GUI.HorizontalScrollbar(new Rect(leftOffset, yOffset + 3, viewport.width - (leftOffset + 5), 25), 0, progress, 0.0f, 1.0f);
					leftOffset += 5;

					string labelText;

					if (isLoading)
					{
						labelText = string.Format(this == assetBundlesManager.preloadingAssetBundle ? "Preloading... ({0:0.0}%)" : "Loading... ({0:0.0}%)", progress * 100.0f);
					}
					else
					{
						if(assetBundle != null)
						{
							labelText = "Loaded";
						}
						else
						{
							labelText = "Cached";
						}
					}

					Color prevColor = GUI.color;

					if(assetBundle != null)
					{
						GUI.color = Color.yellow;
					}

					GUI.Label(new Rect(leftOffset + 5, yOffset, viewport.width - (leftOffset + 5), 25), labelText);
					GUI.color = prevColor;
				}

				GUI.skin.label.alignment = TextAnchor.UpperLeft;
				yOffset += 25;

				// The width hint is the header text width or the left offset, whichever is larger.
				maxWidth = Mathf.Max(leftOffset, maxWidth);

				GUI.skin.label.alignment = prevAlignment;
				guiSizeHint.x = maxWidth;
				guiSizeHint.y = yOffset;

				GUI.EndClip();
			}
		}

		/// <summary>
		/// Aggregate handle returned by LoadAssetBundles. It points at the download for the key now
		/// loading and spreads progress over the keys that were uncached when the batch started;
		/// Clear stops the current inner download and raises Cleared.
		/// </summary>
		private class Transaction : IDownloadTransaction
		{
			public event Action<IDownloadTransaction> Cleared;

			public Transaction()
			{
			}

			/// <summary>
			/// Finalization resets the state and raises Cleared without clearing the inner
			/// download.
			/// </summary>
			~Transaction()
			{
				Clear(false);
			}

			public void SetDownloadTransaction(IDownloadTransaction downloadTransaction, bool isCached)
			{
				// Keys cached at the start do not advance the counter, so progress moves only
				// between real downloads.
				if (!isCached)
				{
					downloadTransactionNumber++;
				}

				this.downloadTransaction = downloadTransaction;
			}

			public void SetDownloadTransactionCount(int count)
			{
				downloadTransactionCount = count;
			}

			public void Clear()
			{
				Clear(true);
			}

			private void Clear(bool abort)
			{
				// After Clear the transaction reports not done and zero progress.
				downloadTransactionCount = 0;
				downloadTransactionNumber = 0;

				if (downloadTransaction != null)
				{
					if (abort)
					{
						downloadTransaction.Clear();
					}

					downloadTransaction = null;
				}

				EventSender.SendEvent(Cleared, this);
			}

			float IDownloadTransaction.Progress
			{
				get
				{
					if (IsDone)
					{
						return 1.0f;
					}

					if (downloadTransaction == null)
					{
						return 0.0f;
					}

					// Without a count, the inner transaction's progress is passed through
					// unchanged.
					if (downloadTransactionCount <= 0)
					{
						return downloadTransaction.Progress;
					}

					// Each download gets an equal share: with 3 downloads, the 2nd at 50% gives
					// (1/3) * ((2 - 1) + 0.5) = 0.5.
					float result = 1.0f / downloadTransactionCount;

					result *= (downloadTransactionNumber - 1) + downloadTransaction.Progress;

					return result;
				}
			}

			public bool IsDone
			{
				get
				{
					// Done only once the counter reaches the count (or there is no count) and the
					// inner transaction is done, so finishing an earlier key does not finish the
					// batch.
					return downloadTransaction != null && (downloadTransactionCount <= 0 || downloadTransactionNumber >= downloadTransactionCount) && downloadTransaction.IsDone;
				}
			}

			string IDownloadTransaction.Error
			{
				get
				{
					return downloadTransaction != null ? downloadTransaction.Error : null;
				}
			}

			ulong IDownloadTransaction.BytesDownloaded
			{
				get
				{
					return downloadTransaction != null ? downloadTransaction.BytesDownloaded : 0;
				}
			}

			ulong IDownloadTransaction.BytesUploaded
			{
				get
				{
					return downloadTransaction != null ? downloadTransaction.BytesUploaded : 0;
				}
			}

			private IDownloadTransaction downloadTransaction;
			private int downloadTransactionCount;
			private int downloadTransactionNumber;
		}

		/// <summary>
		/// One downloader serves the manager and every entry, and holds the disk cache they all
		/// query.
		/// </summary>
		private static ICachedHttpDownloader<AssetBundle> downloader = new CachedHttpDownloader<AssetBundle>();

		/// <summary>
		/// Draws the manager's panel inside a scroll view. contentRect widens to the widest label
		/// drawn, and its height is set to the total drawn height at the end, so the scroll area
		/// matches the content from the next frame on.
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			TextAnchor curTextureAlignment = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.UpperLeft;

			contentRect.width = Mathf.Max(contentRect.width, viewport.width);
			contentRect.height = Mathf.Max(contentRect.height, viewport.height);

			// The view starts 20 pixels down, under the box title drawn in UpdateGui, and uses the
			// size UpdateGui stored.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20, viewportSize.x, viewportSize.y - 20), scrollVector, contentRect);

			float yOffset = 0.0f;

			string label;

			switch (Application.internetReachability)
			{
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					label = "CarrierData";
					break;
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					label = "LocalArea";
					break;
				default:
					label = "---";
					break;
			}

			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("InternetReachability = '{0}'", label));
			yOffset += 20;

			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("IsCachingEnabled = {0}", downloader.IsCachingEnabled));
			yOffset += 20;

			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("IsCachingReady = {0}", downloader.IsCachingReady));
			yOffset += 20;

			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("ExpirationDelay = {0}", downloader.ExpirationDelay));
			yOffset += 20;

			// Dividing by MB turns bytes into megabytes: 209,715,200 bytes shows as 200.0 MB.
			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("MaxDiskSpace = {0:0.0 MB}", downloader.MaxDiskSpace / (MB)));
			yOffset += 20;

			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("SpaceFree = {0:0.0 MB}", downloader.SpaceFree / (MB)));
			yOffset += 20;

			// The percentage falls back to 0 when MaxDiskSpace is not positive, so there is no
			// division by zero.
			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), string.Format("SpaceOccupied = {0:0.0 MB} ({1:0.0%})", downloader.SpaceOccupied / (MB), downloader.MaxDiskSpace > 0 ? (float)downloader.SpaceOccupied / downloader.MaxDiskSpace : 0.0f));
			yOffset += 20;

			GUIContent c = new GUIContent();
			c.text = "IsPreloadingEnabled";
			bool preloadingEnabled = GUI.Toggle(new Rect(0, yOffset, viewport.width, 20), IsPreloadingEnabled, c.text);
			contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);
			yOffset += 25;

			// The setter runs only on a real change, because it writes PlayerPrefs and refreshes
			// preloading.
			if (preloadingEnabled != IsPreloadingEnabled)
			{
				IsPreloadingEnabled = preloadingEnabled;
			}

			// The carrier toggle is greyed out while preloading itself is disabled.
			GUI.enabled = IsPreloadingEnabled;

			c.text = "IsPreloadingEnabledViaCarrierDataNetwork";
			bool preloadingEnabledViaCarrierDataNetwork = GUI.Toggle(new Rect(0, yOffset, viewport.width, 20), IsPreloadingEnabledViaCarrierDataNetwork, c.text);
			contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);
			yOffset += 25;

			if (preloadingEnabledViaCarrierDataNetwork != IsPreloadingEnabledViaCarrierDataNetwork)
			{
				IsPreloadingEnabledViaCarrierDataNetwork = preloadingEnabledViaCarrierDataNetwork;
			}

			GUI.enabled = true;

			c.text = "Clean Cache";
			if (GUI.Button(new Rect(0, yOffset, GUI.skin.button.CalcSize(c).x, 25), c.text))
			{
				CleanCache();
			}

			yOffset += 25;

			GUI.enabled = IsPreloadingActive;

			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.skin.label.fontStyle = FontStyle.Italic;
			GUI.Label(new Rect(0, yOffset, contentRect.width, 25), string.Format("Preloading[{0}/{1}]:", preloadedAssetBundleDataList.Count(), MaxPreloadedAssetBundlesCount));
			yOffset += 30;

			GUI.skin.label.fontStyle = FontStyle.Normal;

			IEnumerable<AssetBundleData> caches = assetBundleDataDict.Values.Where(r => r.IsCached);

			for (int i = 0; i < preloadedAssetBundleDataList.Count(); i++)
			{
				// [+] marks a cached entry, [!] the entry being preloaded now, and [-] any other.
				string label1 = caches.Contains(preloadedAssetBundleDataList[i]) ?  "[+]" : (preloadedAssetBundleDataList[i].IsLoading && preloadingAssetBundle == preloadedAssetBundleDataList[i] ? "[!]" : "[-]");

				// Seconds left before a failed preload may retry: a failure 10 s ago leaves 30 -
				// 10 = 20, drawn in red. An entry that never failed gives a large negative value
				// and no note.
				double failDelayLeft = preloadingFailDelay - (DateTime.UtcNow - preloadedAssetBundleDataList[i].LastFailTime).TotalSeconds;

				Color prevColor = GUI.color;

				if (failDelayLeft > 0)
				{
					GUI.color = Color.red;
				}

				c.text = string.Format("{0} '{1}'{2}", label1, preloadedAssetBundleDataList[i].Key, failDelayLeft > 0 ? string.Format(" ({0:0} sec. fail delay)", failDelayLeft) : string.Empty);
				contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);

				GUI.Label(new Rect(0, yOffset, viewport.width, 20), c.text);
				yOffset += 20;

				GUI.color = prevColor;
			}

			GUI.enabled = true;

			// The query is lazy, so the count below and the loop each evaluate IsLoading again.
			IEnumerable<AssetBundleData> loading = assetBundleDataDict.Values.Where(r => r.IsLoading);

			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.skin.label.fontStyle = FontStyle.Italic;
			GUI.Label(new Rect(0, yOffset, contentRect.width, 25), string.Format("Loading[{0}]:", loading.Count()));
			yOffset += 30;

			GUI.skin.label.fontStyle = FontStyle.Normal;

			int loadingCount = 0;

			foreach (AssetBundleData data in loading)
			{
				if (!data.IsLoading)
				{
					continue;
				}

				// Loading rows are marked [!] for the active preload and [-] for other preload
				// entries; a ">" prefix marks the current entry.
				string format = preloadedAssetBundleDataList.Contains(data) ? preloadingAssetBundle == data ? "({0:0.0}%) [!] '{1}'" : "({0:0.0}%) [-] '{1}'" : "({0:0.0}%) '{1}'";

				string l = string.Format(format, data.Progress * 100.0f, data.Key);

				c.text = currentAssetBundle == data ? ">" + l : l;
				contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);

				GUI.Label(new Rect(0, yOffset, viewport.width, 20), c.text);
				yOffset += 20;

				loadingCount++;
			}

			if (loadingCount == 0)
			{
				c.text = "- - -";
				contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);

				GUI.Label(new Rect(0, yOffset, viewport.width, 20), c.text);
				yOffset += 20;
			}

			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.skin.label.fontStyle = FontStyle.Italic;
			GUI.Label(new Rect(0, yOffset, contentRect.width, 25), string.Format("Cached[{0}]:", caches.Count()));
			yOffset += 30;

			GUI.skin.label.fontStyle = FontStyle.Normal;

			// Cached preload entries come first, in preload order, then the other cached entries;
			// bundles in memory are drawn yellow.
			IEnumerable<AssetBundleData> sortedCache = preloadedAssetBundleDataList.Intersect(caches);
			sortedCache = sortedCache.Concat(caches.Except(sortedCache));

			Color prePrevColor = GUI.color;

			foreach (AssetBundleData data in sortedCache)
			{
				if (data.AssetBundle != null)
				{
					GUI.color = Color.yellow;
				}

				string l =  string.Format(preloadedAssetBundleDataList.Contains(data) ? "[+] '{0}'" : "'{0}'", data.Key);

				c.text = currentAssetBundle == data ? ">" + l : l;
				contentRect.width = Mathf.Max(GUI.skin.label.CalcSize(c).x, contentRect.width);

				GUI.Label(new Rect(0, yOffset, viewport.width, 20), c.text);
				yOffset += 20;

				GUI.color = prePrevColor;
			}

			c.text = "___________ ";
			GUI.Label(new Rect(0, yOffset, contentRect.width, 20), c.text);
			showAssetBundles = GUI.Toggle(new Rect(GUI.skin.label.CalcSize(c).x, yOffset, contentRect.width, 20), showAssetBundles, "Show Asset Bundles ___________");
			yOffset += 20;

			// Each entry is drawn at the height it reported last time, and the panel then advances
			// by the height it reports after drawing.
			if (showAssetBundles)
			{
				foreach (IGuiDebug guiDebug in AssetBundleDataDict.Values.OfType<IGuiDebug>())
				{
					if (guiDebug == null)
					{
						continue;
					}

					guiDebug.UpdateGui(new Rect(0, yOffset, contentRect.width, guiDebug.GuiSizeHint.y));

					contentRect.width = Mathf.Max(guiDebug.GuiSizeHint.x, contentRect.width);
					yOffset += guiDebug.GuiSizeHint.y;
				}
			}
			else
			{
				yOffset += 5;
			}


			contentRect.height = yOffset;

			// The size hint never drops below 200 x 300.
			guiSizeHint.x = Mathf.Max(200, contentRect.width);
			guiSizeHint.y = Mathf.Max(300, contentRect.height);

			GUI.EndScrollView();

			GUI.skin.label.alignment = curTextureAlignment;
		}

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{			
			// The size is stored before GuiWindowFunction reads it to size the scroll view.
			viewportSize = viewport.size;
			GUI.Box(viewport, string.Format("{0} [{1}]:", "AssetBundles", AssetBundleDataDict.Count));

			GuiWindowFunction(viewport);
		}

		private static AssetBundlesManager instance = null;

		/// <summary>
		/// Keyed by bundle key and created lazily through AssetBundleDataDict.
		/// </summary>
		private Dictionary<string, AssetBundleData> assetBundleDataDict;

		/// <summary>
		/// Entry last requested through LoadAssetBundle; while it is set, no background preload
		/// starts.
		/// </summary>
		private AssetBundleData currentAssetBundle;

		/// <summary>
		/// Order is preload priority, as given to SetPreloadedAssetBundles.
		/// </summary>
		private List<AssetBundleData> preloadedAssetBundleDataList = new List<AssetBundleData>();
		/// <summary>
		/// The single entry downloading in the background, or null.
		/// </summary>
		private AssetBundleData preloadingAssetBundle;

		/// <summary>
		/// Static: set once in Instance and afterwards only through the debug toggles.
		/// </summary>
		private static bool isPreloadingEnabledViaCarrierDataNetwork = false;
		private static bool isPreloadingEnabled = false;

		private const int KB = 1024;
		private const float MB = KB * KB;

		private const string PreloadingEnabledName = "preloadingEnabled";
		private const string CarrierDataNetworkPreloadingName = "carrierDataNetworkPreloadingEnabled";
		/// <summary>
		/// Seconds a failed preload waits before it may be retried.
		/// </summary>
		private const int preloadingFailDelay = 30;

		private static float assetBundlesSize = 5.767168f * 1000.0f * 1000.0f;

		/// <summary>
		/// Half the disk budget divided by assetBundlesSize, rounded. With 209,715,200 bytes, 0.5 *
		/// 209,715,200 / 5,767,168 ≈ 18.18, giving 18.
		/// </summary>
		public int MaxPreloadedAssetBundlesCount
		{
			get
			{
				return Mathf.RoundToInt(0.5f * downloader.MaxDiskSpace / assetBundlesSize);
			}
		}

		private bool showAssetBundles = false;

		private Vector2 guiSizeHint = new Vector2(200.0f, 300.0f);
		private Vector2 scrollVector = Vector2.zero;
		private Vector2 viewportSize = Vector2.zero;

		private Rect contentRect = new Rect();

		/// <summary>
		/// -1 can never equal Time.frameCount, so the first usage update is not skipped.
		/// </summary>
		private int lastUsageUpdateFrame = -1;
	}
}
