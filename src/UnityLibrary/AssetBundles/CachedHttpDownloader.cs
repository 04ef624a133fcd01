/*
 * Downloads data over HTTP and keeps chosen url-version pairs on disk, so later requests read the
 * file instead of the network. An index of cached files (key, relative path, size, last-use time)
 * lives in the nested CacheInfo and is stored as JSON through PlayerPrefsManager. The constructor
 * reconciles that index with the folder under Application.persistentDataPath: it drops entries
 * whose files are gone and deletes files the index does not list. A url-version is written to disk
 * only if LoadFromCacheOrDownload or DownloadToCache marked it first; OnDataDownloaded then writes
 * it on a worker thread and records it. After each add, and when MaxDiskSpace changes,
 * RemoveExpired evicts expired entries and then the least recently used ones until the space limit
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;
using UnityLibrary.Serialization;

namespace UnityLibrary.AssetBundles
{
    public class CachedHttpDownloader<T> : BufferedHttpDownloaderBase<T>, ICachedHttpDownloader<T> where T : class
    {
        // By default AssetBundles are cached in memory and due to stripped data from http request Unity Manifest fails to do correct dependencies unpacking
        // When this variable is true assets bundles will be saved to device's storage and manifest will work fine :)
        private const bool LoadCachedAssetBundlesFromFiles = true;

        private const string CacheFolderPathTemplate = "{0}/CachedHttpDownloader/{1}";
        private const string CacheInfoFileName = "CacheInfo.json";
        private const string PathForVersionTemplate = "{0}-{1}/{1}";
        private const string DefaultFileName = "data.bin";
        private const string NameTemplate = "CachedHttpDownloader<{0}>";
        /// <summary>
        /// Index of cached files; every lookup, size total and eviction decision reads it, and each
        /// change to it is saved at once.
        /// </summary>
        private CacheInfo cacheInfo = new CacheInfo();
        /// <summary>
        /// url+version strings whose next download must be written to disk, e.g. "a/b.bundle" with
        /// version 3 gives "a/b.bundle3"; OnDataDownloaded removes a key when it caches it, and
        /// downloads with no key here pass through uncached.
        /// </summary>
        private List<string> keyToCacheList = new List<string>();
        /// <summary>
        /// Filled on the first GetCachePath call and reused after.
        /// </summary>
        private string cachePath;

        /// <summary>
        /// Order matters: the index must be loaded before the stale-entry pass, and stale entries
        /// must be dropped before ClearFolder, which keeps only files the index still lists.
        /// </summary>
        public CachedHttpDownloader()
        {
            // Init cache info file work with it
            cacheInfo.Init(GetCachePath(), CacheInfoFileName, NameTemplate);
            // remove all it's info about missing files
            var notExistingCacheFiles = cacheInfo.CachedFiles.Values.Where(fi => !FileHelper.FileExists(GetCachePath() + "/" + fi.Path)).ToList();
            foreach (var nefi in notExistingCacheFiles)
            {
                // The file is already gone, so only its folder and index entry are removed.
                RemoveFromCache(nefi.Key);
            }
            // clear folder from all no in cache-info files and folders
            ClearFolder(GetCachePath());
        }


        // returns count of removed entries
        private int ClearFolder(string dir)
        {
            // Works depth first: it deletes every file that is neither an index file nor a path
            // listed in the index, then removes the folder itself once nothing is left, which can
            // include the cache root. Example: a folder holding one stray file and no subfolders
            // deletes the file (1) and the folder (1) and returns 2.
            if (!FileHelper.DirectoryExists(dir))
            {
                return 0;
            }
            var removed = 0;
            try
            {
                var folders = FileHelper.GetDirectories(dir);
                foreach (var folder in folders)
                {
                    // Subfolders are cleared first so that emptied ones are already gone when this
                    // folder's emptiness is checked.
                    removed += ClearFolder(folder);
                }
                var entries = FileHelper.GetFileSystemEntries(dir);
                var entriesLength = entries.Count();
                var removedFiles = 0;
                foreach (var entry in entries)
                {
                    // The match is on the exact full string GetCachePath() + "/" + Path, so a
                    // listed file is kept only if its entry path is spelled the same way.
                    if (!entry.EndsWith(CacheInfoFileName) && 
                        cacheInfo.CachedFiles.Values.All(i => GetCachePath() + "/" + i.Path != entry))
                    {
                        //not a cache info or cached file
                        if (FileHelper.DeleteFile(entry))
                        {
                            removedFiles++;
                        }
                    }
                }
                // The folder goes only when every entry was deleted and no subfolder survived,
                // e.g. 3 entries with 3 deleted and no subfolders left.
                if (entriesLength - removedFiles <= 0 && !FileHelper.GetDirectories(dir).Any())
                {
                    FileHelper.DeleteDirectory(dir);
                    removed++;
                }
                return removed + removedFiles;
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("AssetsCleaner failed to clear '{0}' folder due to {1}", dir, e.Message);
                // Only the subfolder count is returned; files already deleted in this folder
                // before the exception are not counted.
                return removed;
            }
        }

        #region ICachedHttpDownloader implementation

        /// <summary>
        /// A cached version is read from its file and returned as a transaction created here. If
        /// the index has no entry or the file read reports failure, the url-version is marked for
        /// caching and a normal download starts, so a fresh copy is fetched and stored again.
        /// </summary>
        IDownloadTransaction ICachedHttpDownloader<T>.LoadFromCacheOrDownload(string url, uint version, Action<T> onLoaded, int priority)
        {
            if (IsVersionCached(url, version))
            {
                var transaction = new HttpDownloader.Transaction(true, false, false);
                var load = LoadFromCache(url, version, onLoaded, null, transaction);
                if (load)
                {
                    return transaction;
                }
            }
            // The Contains check keeps one key per url-version however many times it is requested.
            if (!keyToCacheList.Contains(url + version))
            {
                keyToCacheList.Add(url + version);
            }
            return AddDownloading(url, version, onLoaded, null, false, priority);
        }

        /// <summary>
        /// Uses the same marking as above but never reads the cache first, and the caller hears
        /// only success or failure through a bool callback, not the object.
        /// </summary>
        IDownloadTransaction ICachedHttpDownloader<T>.DownloadToCache(string url, uint version, Action<bool> onLoaded, int priority)
        {
            if (!keyToCacheList.Contains(url + version))
            {
                keyToCacheList.Add(url + version);
            }
            return AddDownloading(url, version, null, onLoaded, false, priority);
        }

        /// <summary>
        /// Returns false when the index has no entry; otherwise the result is whatever
        /// ConvertDataFromFile reports for the file at the recorded path.
        /// </summary>
        private bool LoadFromCache(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, HttpDownloader.Transaction transaction)
        {
            CacheInfo.CachedFileInfo fileInfo;
            if (!cacheInfo.TryGetForVersion(url, version, out fileInfo))
            {
                return false;
            }
            var path = GetCachePath() + "/" + fileInfo.Path;
            return HttpDownloader.ConvertDataFromFile(url, version, onLoaded, onDownloaded, true, transaction, path, LoadCachedAssetBundlesFromFiles);
        }

        /// <summary>
        /// Checks only the index, not whether the file is still on disk.
        /// </summary>
        public bool IsVersionCached(string url, uint version)
        {
            return cacheInfo.IsVersionCached(url, version);
        }

        void ICachedHttpDownloader<T>.CleanCache()
        {
            // Iterates a copy because RemoveFromCache removes from CachedFiles; entries whose file
            // cannot be deleted stay in the index.
            var files = new Dictionary<int, CacheInfo.CachedFileInfo>(cacheInfo.CachedFiles);
            
            foreach (var file in files)
            {
                RemoveFromCache(file.Key);
            }
        }

        /// <summary>
        /// Each cached version lives in its own folder (see GetPathForVersion), so the folder is
        /// deleted after its file; the index entry and its size are dropped last.
        /// </summary>
        private bool RemoveFromCache(int key)
        {
            CacheInfo.CachedFileInfo cachedFileInfo;
            if (!cacheInfo.TryGetForVersion(key, out cachedFileInfo))
            {
                return false;
            }
            var fullFilePath = GetCachePath() + "/" + cachedFileInfo.Path;
            // If the file cannot be deleted and is still there, the entry stays in the index, so
            // the recorded size still counts toward SpaceOccupied.
            if (!FileHelper.DeleteFile(fullFilePath) && FileHelper.FileExists(fullFilePath))
            {
                return false;
            }
            FileHelper.DeleteDirectory(FileHelper.FileDirectoryName(fullFilePath));
            var removed = cacheInfo.Remove(key);
            if (!removed)
            {
                Debug.LogWarningFormat("CachedHttpDownloader failed to delete file with '{0}' key", key);
            }
            return removed;
        }

        void ICachedHttpDownloader<T>.MarkAsUsed(string url, uint version)
        {
            cacheInfo.MarkAsUsed(url, version);
        }

        /// <summary>
        /// Always true, so OnDataDownloaded never skips caching for readiness.
        /// </summary>
        public bool IsCachingEnabled
        {
            get { return true; }
        }

        public bool IsCachingReady
        {
            get { return true; }
        }

        /// <summary>
        /// Not changed by this class; its units are described at RemoveExpired.
        /// </summary>
        int ICachedHttpDownloader<T>.ExpirationDelay { get { return cacheInfo.ExpirationDelay; } }

        long ICachedHttpDownloader<T>.MaxDiskSpace
        {
            get
            {
                return cacheInfo.MaxDiskSpace;
            }
            set
            {
                // An equal value is ignored, so no save and no eviction pass run.
                if (value == cacheInfo.MaxDiskSpace)
                {
                    return;
                }
                cacheInfo.MaxDiskSpace = value;
                // Lowering the limit evicts the least recently used files at once until
                // SpaceOccupied fits.
                RemoveExpired();
            }
        }
        /// <summary>
        /// Negative while SpaceOccupied exceeds MaxDiskSpace.
        /// </summary>
        long ICachedHttpDownloader<T>.SpaceFree { get { return cacheInfo.SpaceFree; } }
        // includes file sizes, no info file size
        long ICachedHttpDownloader<T>.SpaceOccupied { get { return cacheInfo.SpaceOccupied; } }

        #endregion

        #region BufferedHttpDownloader implementation

        /// <summary>
        /// Null data, or data with no caching key, is reported as success with no file path.
        /// Otherwise the key is consumed, so a later download of the same url-version is not cached
        /// unless it is requested again, and the write thread is handed to the transaction.
        /// </summary>
        protected override void OnDataDownloaded(string url, uint version, 
                                     byte[] data, HttpDownloader.Transaction transaction, Action<bool, string> callback)
        {
            if (!IsCachingReady || data == null || !keyToCacheList.Contains(url + version))
            {
                EventSender.SendEvent(callback, true, null);
                return;
            }
            keyToCacheList.Remove(url + version);
            // Save in file only retrieved data, cached data gets back from file
            var thread = CacheVersion(url, version, data, callback);
            transaction.SetWorkerThread(thread);
        }

        /// <summary>
        /// The index is added to only after the write reports success; if the write succeeded but
        /// the index update failed, the written file is deleted and the callback gets false.
        /// </summary>
        private Thread CacheVersion(string url, uint version, byte[] data, Action<bool, string> callback)
        {
            // Save in file only retrieved data, cached data gets from file
            var time = DateTime.UtcNow;
            // A relative path such as "<id>-ui.bundle/ui.bundle"; it is stored in the index
            // relative to the cache root.
            var filePath = GetPathForVersion(url, version);
            var path = GetCachePath() + "/" + filePath;
            var thread = FileHelper.WriteToFileAsync(path, data, true,
                                      res =>
            {
                if (res && cacheInfo.AddFile(url, version, data, filePath))
                {
                    if (DebugManager.IsDebugMode) { Debug.LogFormat("CachedHttpDownloader cached in {0:0.000} secs '{1}' (v{2}) to '{3}' file", (DateTime.UtcNow - time).TotalSeconds, url, version, path); }
                    // Eviction runs after the new entry is in the index, so if the new file alone
                    // exceeds MaxDiskSpace it is evicted in this same pass.
                    RemoveExpired();
                    EventSender.SendEvent(callback, true, path);
                }
                else
                {
                    if (res)
                    {
                        FileHelper.DeleteFile(path);
                    }
                    Debug.LogWarningFormat("CachedHttpDownloader failed to cache '{0}' (v{1}) to '{2}' file", url, version, path);
                    EventSender.SendEvent(callback, false, null);
                }
            });
            return thread;
        }

        /// <summary>
        /// UsedTime and UtcNow are file times in 100-nanosecond units, so ExpirationDelay counts
        /// those units: 10,000,000 means one second. A delay of 0 turns the expiry pass off.
        /// </summary>
        private void RemoveExpired()
        {
            if (cacheInfo.ExpirationDelay > 0 && cacheInfo.CachedFiles.Any(p => p.Value.UsedTime + cacheInfo.ExpirationDelay < cacheInfo.UtcNow))
            {
                // The list is materialised first because RemoveFromCache changes CachedFiles.
                var results = cacheInfo.CachedFiles.Values.Where(fi => fi.UsedTime + cacheInfo.ExpirationDelay < cacheInfo.UtcNow).ToList();
                if (results.Any())
                {
                    for (int i = 0; i < results.Count(); i++)
                    {
                        RemoveFromCache(results.ElementAt(i).Key);
                    }
                }
            }

            if (cacheInfo.SpaceOccupied > cacheInfo.MaxDiskSpace)
            {
                // Oldest UsedTime first, stopping once under the limit. Example: limit 100,
                // occupied 150, files A 40, B 30, C 80 from oldest: removing A leaves 110,
                // removing B leaves 80, and C stays. A file that cannot be deleted keeps its size
                // counted, and the loop moves on to the next.
                var results = cacheInfo.CachedFiles.Values.OrderBy(fi => fi.UsedTime).ToList();
                if (results.Any())
                {
                    for (int i = 0; i < results.Count() && cacheInfo.SpaceOccupied > cacheInfo.MaxDiskSpace; i++)
                    {
                        RemoveFromCache(results.ElementAt(i).Key);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Gives e.g. "&lt;persistentDataPath&gt;/CachedHttpDownloader/&lt;full name of T&gt;";
        /// typeof(T) formats as the type's full name, so each T gets its own folder.
        /// </summary>
        private string GetCachePath()
        {
            if (!string.IsNullOrEmpty(cachePath))
            {
                return cachePath;
            }
            cachePath = string.Format(CacheFolderPathTemplate, Application.persistentDataPath, typeof(T));
            return cachePath;
        }

        /// <summary>
        /// The text after the last '/' is the file name. With no '/', LastIndexOf gives -1 and the
        /// whole url is used; a url ending in '/' gives an empty name and falls back to data.bin.
        /// The result "&lt;id&gt;-name/name" puts each version in its own folder.
        /// </summary>
        private string GetPathForVersion(string url, uint version)
        {
            var lastIndex = url.LastIndexOf("/") + 1;
            var fileName = url.Substring(lastIndex, url.Length - lastIndex);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DefaultFileName;
            }
            return string.Format(PathForVersionTemplate, IdGenerator.ConvertKeyToId(url + version), fileName);
        }

        /// <summary>
        /// Holds the index in a Data object, persisted as JSON under a PlayerPrefsManager key built
        /// from T; every member that changes the index saves it immediately.
        /// </summary>
        private class CacheInfo
        {
            bool isReady;
            private Data data = new Data();
            private string filePath = string.Empty;
            private string saveName = string.Empty;

            /// <summary>
            /// Clock for UsedTime, in 100-nanosecond file-time units.
            /// </summary>
            public long UtcNow { get { return DateTime.UtcNow.ToFileTime(); } }
            /// <summary>
            /// A live dictionary; callers that remove entries while iterating must copy it first.
            /// </summary>
            public IDictionary<int, CachedFileInfo> CachedFiles { get { return data.CachedFiles; } }

            public long MaxDiskSpace
            {
                get
                {
                    return data.maxDiskSpace;
                }
                set
                {
                    if (data.maxDiskSpace == value)
                    {
                        return;
                    }
                    // Negative values are stored as 0; the equality check runs before clamping, so
                    // setting -5 over a current 0 still saves.
                    data.maxDiskSpace = Math.Max(0, value);
                    Save();
                }
            }

            public int ExpirationDelay
            {
                get
                {
                    return data.expirationDelay;
                }
                set
                {
                    if (data.expirationDelay == value)
                    {
                        return;
                    }
                    data.expirationDelay = Mathf.Max(0, value);
                    Save();
                }
            }

            public bool IsCachingReady { get { return isReady; } }

            /// <summary>
            /// Returns false without work when already ready. Otherwise it loads the stored JSON.
            /// With the non-empty path passed by the outer constructor, ready becomes true only if
            /// the JSON deserialised to a non-null Data; with no JSON or bad JSON, the empty
            /// default index is kept.
            /// </summary>
            public bool Init(string path, string fileName, string nameTemplate)
            {
                if (isReady)
                {
                    return false;
                }
                saveName = string.Format(nameTemplate, typeof(T));
                filePath = path + "/" + fileName;
                var dataJson = PlayerPrefsManager.GetString(saveName, string.Empty);
                if (!string.IsNullOrEmpty(dataJson))
                {
                    try
                    {
                        var result = JsonSerializer.Deserialize<Data>(dataJson);
                        if (result != null)
                        {
                            data = result;
                            isReady = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarningFormat("CacheInfo failed to load from '{0}' due to deserialization error: '{1}'", dataJson, e.Message);
                    }
                }
                if (!isReady)
                {
                    isReady = string.IsNullOrEmpty(filePath);
                }
                return isReady;
            }

            /// <summary>
            /// Writes to PlayerPrefsManager and flushes; if serialisation fails nothing is stored
            /// and false is returned.
            /// </summary>
            private bool Save()
            {
                string saveString;
                if (JsonSerializer.Serialize(data, out saveString))
                {
                    PlayerPrefsManager.SetString(saveName, saveString);
                    PlayerPrefsManager.Save();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// All lookups go through this int id of url+version, so url and version must be joined
            /// the same way everywhere.
            /// </summary>
            private int GetKeyFor(string url, uint version)
            {
                return IdGenerator.ConvertKeyToIntId(url + version);
            }

            public long SpaceOccupied { get { return data.spaceOccupied; } }
            public long SpaceFree { get { return MaxDiskSpace - SpaceOccupied; } }

            /// <summary>
            /// Reuses an existing entry and adjusts spaceOccupied by the size change: re-adding a
            /// 500-byte version with 800 bytes adds 300. The data parameter hides the field, hence
            /// this.data. The in-memory change stays even when Save fails.
            /// </summary>
            public bool AddFile(string url, uint version,
                                byte[] data, string path)
            {
                CachedFileInfo fileInfo;
                var key = GetKeyFor(url, version);
                if (!TryGetForVersion(url, version, out fileInfo))
                {
                    fileInfo = new CachedFileInfo();
                    this.data.CachedFiles.Add(key, fileInfo);
                }
                long oldSize = fileInfo.Size;
                fileInfo.Key = key;
                fileInfo.Size = data != null ? data.Length : 0;
                fileInfo.UsedTime = UtcNow;
                fileInfo.Path = path;
                this.data.spaceOccupied += fileInfo.Size - oldSize;
                return Save();
            }

            public bool TryGetForVersion(string url, uint version,
                                     out CachedFileInfo fileInfo)
            {
                return TryGetForVersion(GetKeyFor(url, version), out fileInfo);
            }

            public bool TryGetForVersion(int key, out CachedFileInfo fileInfo)
            {
                if (!data.CachedFiles.TryGetValue(key, out fileInfo))
                {
                    return false;
                }
                return true;
            }

            public bool IsVersionCached(string url, uint version)
            {
                return CachedFiles.ContainsKey(GetKeyFor(url, version));
            }

            /// <summary>
            /// Refreshing UsedTime delays expiry and moves the entry back in eviction order. A
            /// failed save restores the old time, yet true is still returned because the entry
            /// exists.
            /// </summary>
            public bool MarkAsUsed(string url, uint version)
            {
                CachedFileInfo fileInfo;
                if (TryGetForVersion(url, version, out fileInfo))
                {
                    long lastTime = fileInfo.UsedTime;
                    fileInfo.UsedTime = UtcNow;
                    if (lastTime != fileInfo.UsedTime && !Save())
                    {
                        fileInfo.UsedTime = lastTime;
                    }
                    return true;
                }
                return false;
            }

            public bool Remove(string url, uint version)
            {
                return Remove(GetKeyFor(url, version));
            }

            /// <summary>
            /// Returns true when the key is absent; when the save fails, the entry is put back and
            /// false is returned.
            /// </summary>
            public bool Remove(int key)
            {
                CachedFileInfo fileInfo;
                if (TryGetForVersion(key, out fileInfo))
                {
                    data.spaceOccupied -= fileInfo.Size;
                    data.CachedFiles.Remove(key);
                    if (!Save())
                    {
                        data.CachedFiles.Add(key, fileInfo);
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// UsedTime uses UtcNow's file-time units; Path is relative to the cache root.
            /// </summary>
            public class CachedFileInfo
            {
                public int Key { get; set; }
                public long UsedTime { get; set; }
                public long Size { get; set; }
                public string Path { get; set; }
                public string Hash { get; set; }
            }

            public class Data
            {
                public long maxDiskSpace;
                public long spaceOccupied;
                public int expirationDelay;
                private Dictionary<int, CachedFileInfo> cachedFilesDict = new Dictionary<int, CachedFileInfo>();

                /// <summary>
                /// Array form used for serialisation: the getter copies the values, and the setter
                /// rebuilds the dictionary, treating null as empty and keeping the first of any
                /// duplicate keys.
                /// </summary>
                public CachedFileInfo[] cachedFiles
                {
                    get { return cachedFilesDict.Values.ToArray(); }
                    set
                    {
                        cachedFilesDict.Clear();
                        if (value != null)
                        {
                            foreach (var item in value)
                            {
                                if (!cachedFilesDict.ContainsKey(item.Key))
                                {
                                    cachedFilesDict.Add(item.Key, item);
                                }
                            }
                        }
                    }
                }

                public Dictionary<int, CachedFileInfo> CachedFiles { get { return cachedFilesDict; } }
            }

            public class DataTmp
            {
                public long maxDiskSpace;
                public long spaceOccupied;
                public int expirationDelay;
            }
        }
    }
}
