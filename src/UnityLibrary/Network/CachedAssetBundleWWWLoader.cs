/*
 * Adds control of Unity's AssetBundle disk cache to the shared WWW loader queue. Both load calls
 * feed the same static queue as WWWLoader with buffering turned off, while the other members pass
 * straight through to UnityEngine.Caching. IsVersionCached keeps one cached answer per URL and
 * version, and refreshes it at most once per rendered frame.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using UnityLibrary.Additions;


namespace UnityLibrary.Network {
    //===================================================================================================================
    public class CachedAssetBundleWWWLoader<T> : WWWLoader<T>, ICachedHttpDownloader<T> where T : class {

        //===============================================================================================================
        // Variables
        //===============================================================================================================
        private Dictionary<string, UnityKeyValuePair<int, bool>> cachedVersionDict = new Dictionary<string, UnityKeyValuePair<int, bool>>();

        //===============================================================================================================
        public CachedAssetBundleWWWLoader() {
            // This sets a process-wide Caching flag, and it is set again each time a loader is
            // constructed.
            Caching.compressionEnabled = true;
        }

        //===============================================================================================================
        // ICachedHttpDownloader interface
        //===============================================================================================================

        IDownloadTransaction ICachedHttpDownloader<T>.LoadFromCacheOrDownload(string url, uint version, Action<T> onLoaded, int priority) {
            return AddDownloading(url, version, onLoaded, null, false, priority);
        }

        IDownloadTransaction ICachedHttpDownloader<T>.DownloadToCache(string url, uint version, Action<bool> onLoaded, int priority) {
            // Passes no load callback, only a bool report of success, so the result is fetched
            // into the cache rather than handed to the caller.
            return AddDownloading(url, version, null, onLoaded, false, priority);
        }

        bool ICachedHttpDownloader<T>.IsVersionCached(string url, uint version) {
            UnityKeyValuePair<int, bool> isVersionCached;
            // A hit counts only when it was checked during the current rendered frame; older
            // entries fall through and are refreshed in place.
            if(cachedVersionDict.TryGetValue(url + version, out isVersionCached) && (isVersionCached.Key == Time.renderedFrameCount)) {
                return isVersionCached.Value;
            }
            
            // After a failed TryGetValue the out value is null, so a new pair is created and
            // stored; a stale one found earlier is reused.
            if(isVersionCached == null) {
                isVersionCached = new UnityKeyValuePair<int, bool>();
                cachedVersionDict.Add(url + version, isVersionCached);
            }

            isVersionCached.Value = Caching.IsVersionCached(url, (int)version);
            isVersionCached.Key = Time.renderedFrameCount;
            return isVersionCached.Value;
        }

        void ICachedHttpDownloader<T>.CleanCache() {
            // The memo is emptied together with the disk cache so that no old true answer outlives
            // the files.
            cachedVersionDict.Clear();
            Caching.CleanCache();
        }

        void ICachedHttpDownloader<T>.MarkAsUsed(string url, uint version) {
            Caching.MarkAsUsed(url, (int)version);
        }

        bool ICachedHttpDownloader<T>.IsCachingEnabled {
            get { return Caching.enabled; }
        }

        bool ICachedHttpDownloader<T>.IsCachingReady {
            get { return Caching.ready; }
        }

        int ICachedHttpDownloader<T>.ExpirationDelay {
            get { return Caching.expirationDelay; }
        }

        long ICachedHttpDownloader<T>.MaxDiskSpace {
            get {
                return Caching.maximumAvailableDiskSpace;
            }
            set {
                Caching.maximumAvailableDiskSpace = value;
            }
        }

        long ICachedHttpDownloader<T>.SpaceFree {
            get { return Caching.spaceFree; }
        }

        long ICachedHttpDownloader<T>.SpaceOccupied {
            get { return Caching.spaceOccupied; }
        }
    }
}
