/*
 * Coordinates downloads so each url-version is fetched once however many callers ask, with at most
 * ten running at a time. Each url-version gets one StackedDownloaderLoadData holding every
 * caller's callbacks. Each caller gets its own Transaction from CreateTransaction, linked through
 * SetDownloadTransaction to the single transaction that Download returns once the fetch starts.
 * Requests over the limit wait in a queue, and each finished download frees a slot for the
 * highest-priority waiting one, while priority -1 starts at once regardless of the limit. Buffered
 * entries keep their loaded object after completion so later requests are answered immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary.Additions;

namespace UnityLibrary.Network
{
    public class StackedDownloader<T, Transaction> where T : class where Transaction : IDownloadTransaction
    {
        public delegate IDownloadTransaction DownloadDelegate(string url, uint version, StackedDownloaderLoadData<T> loadData);

        public delegate Transaction CreateTransactionDelegate(bool isDone);

        public delegate void SetDownloadTransactionDelegate(Transaction transaction, IDownloadTransaction downloadTransaction);

        /// <summary>
        /// Supplied by the owner: Download starts the real fetch, CreateTransaction makes
        /// per-caller handles, and SetDownloadTransaction links a handle to the fetch's
        /// transaction, which may be null.
        /// </summary>
        private DownloadDelegate Download;
        private CreateTransactionDelegate CreateTransaction;
        private SetDownloadTransactionDelegate SetDownloadTransaction;

        private const int MaxStackSize = 10;

        /// <summary>
        /// Keyed by url+version, e.g. "a/b.bundle" with version 3 gives "a/b.bundle3"; one entry
        /// per url-version until it is cleared.
        /// </summary>
        private Dictionary<string /* url */, StackedDownloaderLoadData<T>> loadDataList = new Dictionary<string, StackedDownloaderLoadData<T>>();
        /// <summary>
        /// The transaction Download returned for each started entry.
        /// </summary>
        private Dictionary<StackedDownloaderLoadData<T>, IDownloadTransaction> loadDataTransactions = new Dictionary<StackedDownloaderLoadData<T>, IDownloadTransaction>();
        /// <summary>
        /// Caller handles created before their entry started; TryStartDownloading links and drops
        /// them.
        /// </summary>
        private Dictionary<StackedDownloaderLoadData<T>, List<Transaction>> transactions = new Dictionary<StackedDownloaderLoadData<T>, List<Transaction>>();
        /// <summary>
        /// Entries whose object is kept after loading; a buffered entry with an object survives
        /// ClearLoadData.
        /// </summary>
        private List<StackedDownloaderLoadData<T>> bufferedLoadData = new List<StackedDownloaderLoadData<T>>();
        /// <summary>
        /// Running downloads, capped at MaxStackSize except for priority -1 entries.
        /// </summary>
        private List<StackedDownloaderLoadData<T>> stack = new List<StackedDownloaderLoadData<T>>();
        /// <summary>
        /// Waiting entries, started one per finished download.
        /// </summary>
        private List<StackedDownloaderLoadData<T>> queue = new List<StackedDownloaderLoadData<T>>();
        /// <summary>
        /// Keys whose download finished at least once; entries are never removed.
        /// </summary>
        private List<string /* url */> wasLoaded = new List<string>();

        public StackedDownloader(DownloadDelegate downloadDelegate, CreateTransactionDelegate createTransactionDelegate, SetDownloadTransactionDelegate setDownloadTransactionDelegate)
        {
            Download = downloadDelegate;
            CreateTransaction = createTransactionDelegate;
            SetDownloadTransaction = setDownloadTransactionDelegate;
        }
        
        /// <summary>
        /// An empty url fails at once and returns null. A known url-version either answers from its
        /// loaded object with an already-done handle or, if still pending, gets one more caller
        /// attached. A loaded entry with no object is cleared and fetched again.
        /// </summary>
        public IDownloadTransaction AddDownloading(string url, uint version
                                                , Action<T> onLoaded
                                                , Action<bool> onDownloaded
                                                , bool isBuffered
                                                , int priority = 0)
        {
            if (string.IsNullOrEmpty(url))
            {
                onDownloaded.SendEvent(false);
                onLoaded.SendEvent((T)(object)null);
                return null;
            }
            StackedDownloaderLoadData<T> loadData;
            var key = url + version;
            if (loadDataList.TryGetValue(key, out loadData))
            {
                // same url version already in downloading or buffer
                IDownloadTransaction transaction;
                loadDataTransactions.TryGetValue(loadData, out transaction);
                if (loadData.IsLoaded)
                {
                    if (loadData.Obj != null)
                    {
                        // loaded instantly
                        onDownloaded.SendEvent(true);
                        onLoaded.SendEvent(loadData.Obj);
                        var instantlyCompletedTransaction = CreateTransaction(true);
                        SetDownloadTransaction(instantlyCompletedTransaction, transaction);
                        return instantlyCompletedTransaction;
                    }
                    // Obj is null here, so ClearLoadData removes the key, which lets AddLoadData
                    // below add it again without a duplicate-key error.
                    ClearLoadData(loadData);
                }
                else
                {
                    UpdateLoadData(loadData, isBuffered);
                    return AddTransactionToLoadData(loadData, onLoaded, onDownloaded, transaction, priority);
                }
            }
            // A new entry starts now if a slot is free; otherwise it waits in the queue.
            loadData = AddLoadData(url, version, isBuffered, priority);
            var loadTransaction = AddTransactionToLoadData(loadData, onLoaded, onDownloaded, null, priority);
            if (!TryStartDownloading(loadData))
            {
                queue.Add(loadData);
            }
            return loadTransaction;
        }
        

        private StackedDownloaderLoadData<T> AddLoadData(string url, uint version, bool isBuffered, int priority)
        {
            StackedDownloaderLoadData<T> loadData;
            loadData = new StackedDownloaderLoadData<T>(url, version, priority);
            loadData.Cleared += OnDataCleared;
            loadDataList.Add(url + version, loadData);
            UpdateLoadData(loadData, isBuffered);

            return loadData;
        }

        /// <summary>
        /// Only ever adds: once any request asks for buffering, the entry stays buffered until
        /// RemoveFromBuffer.
        /// </summary>
        private void UpdateLoadData(StackedDownloaderLoadData<T> loadData, bool isBuffered)
        {
            if (isBuffered && !bufferedLoadData.Contains(loadData))
            {
                bufferedLoadData.Add(loadData);
            }
        }

        private IDownloadTransaction AddTransactionToLoadData(StackedDownloaderLoadData<T> loadData
                                                              , Action<T> onLoaded
                                                              , Action<bool> onDownloaded
                                                              , IDownloadTransaction downloadTransaction
                                                              , int priority)
        {
            // Before the entry starts, downloadTransaction is null; the handle is kept in
            // transactions so TryStartDownloading can link it later.
            var trans = CreateTransaction(false);
            SetDownloadTransaction(trans, downloadTransaction);
            loadData.AddDownloadedCallback(trans, onDownloaded);
            loadData.AddLoadedCallback(trans, onLoaded);
            List<Transaction> trans2;
            if (!transactions.TryGetValue(loadData, out trans2))
            {
                trans2 = new List<Transaction>();
                transactions.Add(loadData, trans2);
            }
            trans2.Add(trans);

            // Priority -1 means urgent: a queued item raised to -1 starts at once, even over the
            // limit. It is taken out of the queue when it starts.
            if (loadData.UpgradePriority(priority)
                && loadData.Priority == -1
                && queue.Contains(loadData))
            {
                queue.Remove(loadData);
                TryStartDownloading(loadData);
            }
            return trans;
        }

        private bool TryStartDownloading(StackedDownloaderLoadData<T> loadData)
        {
            // Example: with 10 running, a priority 5 entry waits but a -1 entry starts as the
            // 11th.
            if (stack.Count < MaxStackSize || loadData.Priority == -1)
            {
                stack.Add(loadData);
                var trans = Download(loadData.Url, loadData.Version, loadData);
                // The guard keeps the first recorded transaction if the entry is started again.
                if (!loadDataTransactions.ContainsKey(loadData))
                {
                    loadDataTransactions.Add(loadData, trans);
                }
                
                List<Transaction> trans2;
                if (transactions.TryGetValue(loadData, out trans2))
                {
                    foreach (var item in trans2)
                    {
                        SetDownloadTransaction(item, trans);
                    }
                    trans2.Clear();
                    transactions.Remove(loadData);
                }
                // Runs on completion whatever the outcome.
                loadData.SetDoneCallback(trans, (d) =>
                {
                    var key = loadData.Url + loadData.Version;
                    if (!string.IsNullOrEmpty(loadData.Url) && !wasLoaded.Contains(key))
                    {
                        wasLoaded.Add(key);
                    }

                    stack.Remove(loadData);

                    // Only one waiting entry is started per finished download.
                    if (queue.Any() && stack.Count < MaxStackSize)
                    {
                        StackedDownloaderLoadData<T> topPriority = null;
                        // Picks the highest priority, earliest on ties: priorities [2, 5, 5] pick
                        // the first 5. A -1 item replaces the current pick, but any later item
                        // with a higher priority takes its place.
                        foreach (var item in queue)
                        {
                            if (item.Priority == -1 || topPriority == null || item.Priority > topPriority.Priority)
                            {
                                topPriority = item;
                            }
                        }
                        if (topPriority != null)       
                        {
                            queue.Remove(topPriority);
                            // If the start fails, the entry's callers get false and a null object.
                            if (!TryStartDownloading(topPriority))
                            {
                                topPriority.EmitDownloaded(false);
                                topPriority.EmitLoaded((T)(object)null);
                            }
                        }
                    }
                });
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Raised by the entry's Cleared event.
        /// </summary>
        private void OnDataCleared(StackedDownloaderLoadData<T> loadData)
        {
            ClearLoadData(loadData);
        }

        /// <summary>
        /// Clears the fetch transaction and drops pending handles. The entry is then unloaded and
        /// forgotten unless it is buffered with an object, in which case it stays in loadDataList
        /// to serve later requests.
        /// </summary>
        private void ClearLoadData(StackedDownloaderLoadData<T> loadData)
        {
            if (loadData == null)
            {
                return;
            }
            loadData.Cleared -= OnDataCleared;
            IDownloadTransaction transaction;
            if (loadDataTransactions.TryGetValue(loadData, out transaction))
            {
                loadDataTransactions.Remove(loadData);
                transaction.Clear();
            }
            List<Transaction> trans2;
            if (transactions.TryGetValue(loadData, out trans2))
            {
                trans2.Clear();
                transactions.Remove(loadData);
            }

            if (loadData.Obj == null || !bufferedLoadData.Contains(loadData))
            {
                if (bufferedLoadData.Contains(loadData))
                {
                    bufferedLoadData.Remove(loadData);
                }
                loadData.Unload();
                loadDataList.Remove(loadData.Url + loadData.Version);
            }
        }

        private static bool AreTypesEqual<T1, T2>()
        {
            return typeof(T1) == typeof(T2);
        }

        /// <summary>
        /// An entry that is already loaded is cleared now and, being no longer buffered, is
        /// unloaded and forgotten; a still-loading entry only loses the flag.
        /// </summary>
        public void RemoveFromBuffer(string url, uint version)
        {
            var key = url + version;
            StackedDownloaderLoadData<T> loadData;
            if (loadDataList.TryGetValue(key, out loadData))
            {
                if (bufferedLoadData.Contains(loadData))
                {
                    bufferedLoadData.Remove(loadData);
                    if (loadData.IsLoaded)
                    {
                        ClearLoadData(loadData);
                    }
                }
            }
        }

        /// <summary>
        /// True once a download of this url-version has finished, whether it succeeded or not.
        /// </summary>
        public bool WasLoad(string url, uint version)
        {
            return wasLoaded.Contains(url + version);
        }
    }
}
