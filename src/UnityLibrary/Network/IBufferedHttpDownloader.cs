/*
 * Declares two downloader contracts for a class type T. The buffered one downloads by URL and
 * version or serves the result from a buffer. The cached one adds a disk cache with a space limit,
 * an expiration delay, usage marking and cleanup. Each load returns an IDownloadTransaction and
 * takes an optional int priority that defaults to 0.
 */
using System;

namespace UnityLibrary.Network
{
    public interface IBufferedHttpDownloader<T>
        where T : class
    {
        IDownloadTransaction Download(string url, uint version, Action<T> onLoaded, int priority = 0);
        IDownloadTransaction LoadFromBufferOrDownload(string url, uint version, Action<T> onLoaded, int priority = 0);
        void RemoveFromBuffer(string url, uint version);
    }

    public interface ICachedHttpDownloader<T> : IBufferedHttpDownloader<T>
        where T : class
    {
        IDownloadTransaction LoadFromCacheOrDownload(string url, uint version, Action<T> onLoaded, int priority = 0);
        /// <summary>
        /// Its callback receives only a bool rather than a T, since the data goes to the cache
        /// instead of to the caller.
        /// </summary>
        IDownloadTransaction DownloadToCache(string url, uint version, Action<bool> onLoaded, int priority = 0);

        bool IsCachingEnabled { get; }
        bool IsCachingReady { get; }

        bool IsVersionCached(string url, uint version);

        int ExpirationDelay { get; }

        void CleanCache();
        void MarkAsUsed(string url, uint version);

        long MaxDiskSpace { get; set; }
        long SpaceFree { get; }
        long SpaceOccupied { get; }
    }
}
