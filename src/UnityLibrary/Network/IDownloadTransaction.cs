/*
 * A handle on one download, with progress, completion, error text and byte counts; the Cleared
 * event hands listeners the transaction itself.
 */
using System;

namespace UnityLibrary.Network
{
    public interface IDownloadTransaction
    {
        event Action<IDownloadTransaction> Cleared;

        void Clear();

        float Progress { get; }
        bool IsDone { get; }
        string Error { get; }
        ulong BytesDownloaded { get; }
        ulong BytesUploaded { get; }
    }
}
