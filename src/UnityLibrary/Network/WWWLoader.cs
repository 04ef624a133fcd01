/*
 * Offers static download and buffered-load calls for a single result type T, queued through a
 * shared StackedDownloader. Static fields are per closed generic type, so each T has its own queue
 * and buffer, and the explicit interface members on instances forward to the same statics. The
 * queue calls Download to start a request through the MonoWWWLoader singleton and wraps each
 * request in a Transaction built by CreateTransaction and linked by SetDownloadTransaction.
 * Results return through OnSuccess and OnError, which tell any download-only listener before the
 * load listener.
 */
using System;
using UnityEngine;

using UnityLibrary.Additions;


namespace UnityLibrary.Network {
    //===================================================================================================================
    public class WWWLoader<T> : IBufferedHttpDownloader<T> where T : class {

        //===============================================================================================================
        // Variables
        //===============================================================================================================

        private static IHttpLoader httpLoader = null;
        /// <summary>
        /// Built during static initialization with the three delegates it uses to start requests,
        /// create transactions and link them to the HTTP transaction.
        /// </summary>
        private static StackedDownloader<T, Transaction> stackedDownloader = new StackedDownloader<T, Transaction>(Download, CreateTransaction, SetDownloadTransaction);

        //===============================================================================================================
        private static IDownloadTransaction Download(string url, uint version, StackedDownloaderLoadData<T> loadData) {
            if (httpLoader == null) {
                // Taken on first use rather than at static initialization, so the singleton only
                // has to exist by the time the first request starts.
                httpLoader = MonoBehaviourSingletone<MonoWWWLoader>.Instance;
            }
            // The URL and version come from loadData, not from the parameters. The onDownloaded
            // gate returns HasLoadedCallback, so when no load callback is waiting, MonoWWWLoader
            // skips decoding and OnSuccess receives null.
            IDownloadTransaction downloadTransaction = httpLoader.Download<T>(loadData.Url, loadData.Version, (T data) => OnSuccess(loadData.Url, loadData.EmitLoaded, loadData.EmitDownloaded, data), (error) => OnError(loadData.Url, loadData.EmitLoaded, loadData.EmitDownloaded, error), () => loadData.HasLoadedCallback);
            return downloadTransaction;
        }

        //===============================================================================================================
        protected class Transaction : IDownloadTransaction {

            //===========================================================================================================
            // Variables
            //===========================================================================================================

            private IDownloadTransaction downloadTransaction;
            private bool isDone;


            //===========================================================================================================
            // Constructor
            //===========================================================================================================

            public Transaction(bool isDone) {
                // When created as already done, IsDone and Progress report completion no matter
                // what the inner transaction says.
                this.isDone = isDone;
            }

            /// <summary>
            /// The finalizer runs Clear, so Cleared may also be raised from the garbage collector's
            /// finalizer thread.
            /// </summary>
            ~Transaction() {
                Clear();
            }

            //===========================================================================================================
            // IDownloadTransaction interface
            //===========================================================================================================

            public event Action<IDownloadTransaction> Cleared;

            public void SetDownloadTransaction(IDownloadTransaction downloadTransaction) {
                this.downloadTransaction = downloadTransaction;
            }

            public void Clear() {
                // Clear only detaches this wrapper; it does not call Clear on the inner HTTP
                // transaction, so that request keeps running.
                isDone = true;
                downloadTransaction = null;
                EventSender.SendEvent<IDownloadTransaction>(Cleared, this);
            }

            float IDownloadTransaction.Progress {
                // Reports 1 once done; otherwise it uses the inner transaction's progress, or 0
                // before one is linked.
                get { return IsDone ? 1f : (downloadTransaction != null ? downloadTransaction.Progress : 0f); }
            }

            public bool IsDone {
                // Done when marked done at creation or by Clear, or when the linked inner
                // transaction reports done.
                get { return isDone || ((downloadTransaction != null) && downloadTransaction.IsDone); }
            }

            string IDownloadTransaction.Error {
                get { return (downloadTransaction != null) ? downloadTransaction.Error : null; }
            }

            ulong IDownloadTransaction.BytesDownloaded {
                get { return (downloadTransaction != null) ? downloadTransaction.BytesDownloaded : 0; }
            }

            ulong IDownloadTransaction.BytesUploaded {
                get { return (downloadTransaction != null) ? downloadTransaction.BytesUploaded : 0; }
            }
        }

        //===============================================================================================================
        // IBufferedHttpDownloader interface
        //===============================================================================================================

        IDownloadTransaction IBufferedHttpDownloader<T>.Download(string url, uint version, Action<T> onLoaded, int priority) {
            // Instance calls forward to the static members, so every instance for the same T
            // shares one queue and buffer.
            return Download(url, version, onLoaded, priority);
        }

        IDownloadTransaction IBufferedHttpDownloader<T>.LoadFromBufferOrDownload(string url, uint version, Action<T> onLoaded, int priority) {
            return LoadFromBufferOrDownload(url, version, onLoaded, priority);
        }

        void IBufferedHttpDownloader<T>.RemoveFromBuffer(string url, uint version) {
            RemoveFromBuffer(url, version);
        }

        //===============================================================================================================
        public static IDownloadTransaction LoadFromBufferOrDownload(string url, Action<T> onLoaded, int priority = 0) {
            // Overloads without a version use 0 as the version.
            return LoadFromBufferOrDownload(url, 0, onLoaded, priority);
        }

        public static IDownloadTransaction LoadFromBufferOrDownload(string url, uint version, Action<T> onLoaded, int priority = 0) {
            // The only entry point that asks the queue to buffer results; Download and the
            // cached-bundle loader pass false.
            return AddDownloading(url, version, onLoaded, null, true, priority);
        }

        public static IDownloadTransaction Download(string url, Action<T> onLoaded, int priority = 0) {
            return Download(url, 0, onLoaded, priority);
        }

        public static IDownloadTransaction Download(string url, uint version, Action<T> onLoaded, int priority = 0) {
            return AddDownloading(url, version, onLoaded, null, false, priority);
        }

        //===============================================================================================================
        protected static IDownloadTransaction AddDownloading(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool isBuffered, int priority = 0) {
            return stackedDownloader.AddDownloading(url, version, onLoaded, onDownloaded, isBuffered, priority);
        }

        public static bool WasLoad(string url) {
            return WasLoad(url, 0);
        }

        public static bool WasLoad(string url, uint version) {
            return stackedDownloader.WasLoad(url, version);
        }

        public static void RemoveFromBuffer(string url) {
            RemoveFromBuffer(url, 0);
        }

        public static void RemoveFromBuffer(string url, uint version) {
            stackedDownloader.RemoveFromBuffer(url, version);
        }

        //===============================================================================================================
        protected static void OnError(string url, Action<T> onLoaded, Action<bool> onDownloaded, IHttpError error) {
            // The error and URL are ignored: a failure is reported as false to the download
            // listener and null to the load listener, in that order.
            EventSender.SendEvent(onDownloaded, false);
            EventSender.SendEvent(onLoaded, null as T);
        }

        //===============================================================================================================
        protected static void OnSuccess(string url, Action<T> onLoaded, Action<bool> onDownloaded, T data) {
            // The download listener hears true before the load listener gets the data, even when
            // data is null because decoding was skipped.
            EventSender.SendEvent(onDownloaded, true);
            EventSender.SendEvent(onLoaded, data);
        }

        //===============================================================================================================
        private static Transaction CreateTransaction(bool isDone) {
            return new Transaction(isDone);
        }

        private static void SetDownloadTransaction(Transaction transaction, IDownloadTransaction downloadTransaction) {
            // A null transaction is ignored, so linking cannot throw when the queue has no
            // wrapper.
            if (transaction != null) {
                transaction.SetDownloadTransaction(downloadTransaction);
            }
        }
    }
}
