/*
 * Tracks one download entry for a URL, version and priority, together with the callbacks of the
 * transactions waiting on it. Loaded callbacks get the object and downloaded callbacks get a
 * success flag; both are keyed by transaction, and subscribing to a transaction's Cleared event
 * lets a cancelled one be answered with null or false and dropped. When no loaded callbacks and no
 * downloaded callbacks other than the done transaction's remain, the entry clears itself and
 * raises Cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary.Additions;

namespace UnityLibrary.Network
{
	public class StackedDownloaderLoadData<T> where T : class
	{
		public event Action<StackedDownloaderLoadData<T>> Cleared;

		private readonly Dictionary<IDownloadTransaction, Action<T>> callbacks = new Dictionary<IDownloadTransaction, Action<T>>();
		private readonly Dictionary<IDownloadTransaction, Action<bool>> downloadedCallbacks = new Dictionary<IDownloadTransaction, Action<bool>>();

		private bool isLoaded;
		private bool isCleared;

		/// <summary>
		/// Every emit fires this transaction's downloaded callback first, and that callback alone
		/// does not keep the entry alive.
		/// </summary>
		private IDownloadTransaction doneTransaction;

		public StackedDownloaderLoadData(string url, uint version, int priority)
		{
			Url = url;
			Version = version;
			Priority = priority;
		}

		public string Url { get; private set; }
		public uint Version { get; private set; }
		public int Priority { get; private set; }
		public T Obj { get; private set; }

		public bool IsLoaded
		{
			get { return isLoaded; }
		}

		public bool HasLoadedCallback
		{
			get { return callbacks.Any(); }
		}

		public void AddLoadedCallback(IDownloadTransaction transaction, Action<T> callback)
		{
			if (transaction == null)
				return;

			// Null callbacks and repeat registrations for a transaction are ignored, so the first
			// one wins.
			if (callback != null && !callbacks.ContainsKey(transaction))
			{
				transaction.Cleared += OnTransactionCleared;
				callbacks.Add(transaction, callback);
			}
		}

		public void AddDownloadedCallback(IDownloadTransaction transaction, Action<bool> callback)
		{
			if (transaction == null)
				return;

			if (callback != null && !downloadedCallbacks.ContainsKey(transaction))
			{
				transaction.Cleared += OnTransactionCleared;
				downloadedCallbacks.Add(transaction, callback);
			}
		}

		public void SetDoneCallback(IDownloadTransaction transaction, Action<bool> callback)
		{
			if (transaction == null)
				return;

			// Replaces any previous done transaction, but its callback is stored only if that
			// transaction had no downloaded callback yet.
			doneTransaction = transaction;
			AddDownloadedCallback(transaction, callback);
		}

		public bool UpgradePriority(int priority)
		{
			// -1 beats any non-negative priority, and a positive value wins only if it is higher.
			// Examples: 2 to 5 is true, 5 to 3 is false, 4 to -1 is true, -1 to 7 is true.
			if ((priority == -1 && Priority >= 0) ||
				(priority > 0 && priority > Priority))
			{
				Priority = priority;
				return true;
			}

			return false;
		}

		public void EmitLoaded(T obj)
		{
			Obj = obj;
			isLoaded = true;

			EmitAndClearCallbacks(callbacks, Obj);
		}

		public void EmitDownloaded(bool downloaded)
		{
			isLoaded = true;
			EmitAndClearCallbacks(downloadedCallbacks, downloaded);
		}

		private void OnTransactionCleared(IDownloadTransaction transaction)
		{
			ClearTransaction(transaction);
		}

		/// <summary>
		/// Runs once. It answers remaining downloaded callbacks with whether Obj is set and loaded
		/// callbacks with Obj, and keeps Obj, which Unload nulls afterwards.
		/// </summary>
		private void Clear()
		{
			if (isCleared)
				return;

			isCleared = true;

			EmitAndClearCallbacks(downloadedCallbacks, Obj != null);
			EmitAndClearCallbacks(callbacks, Obj);

			doneTransaction = null;

			EventSender.SendEvent(Cleared, this);
		}

		public void Unload()
		{
			Clear();

			Obj = null;
		}

		private void ClearTransaction(IDownloadTransaction transaction)
		{
			if (transaction == null)
				return;

			Action<bool> downloadedCallback;
			if (downloadedCallbacks.TryGetValue(transaction, out downloadedCallback))
			{
				transaction.Cleared -= OnTransactionCleared;
				downloadedCallbacks.Remove(transaction);
				EventSender.SendEvent(downloadedCallback, false);
			}

			Action<T> loadedCallback;
			if (callbacks.TryGetValue(transaction, out loadedCallback))
			{
				transaction.Cleared -= OnTransactionCleared;
				callbacks.Remove(transaction);
				EventSender.SendEvent(loadedCallback, null);
			}

			// Example: if only the done transaction's downloaded callback is left, All is true and
			// the entry clears.
			if (!callbacks.Any() && downloadedCallbacks.All(p => p.Key == doneTransaction))
			{
				Clear();
			}
		}

		/// <summary>
		/// The done callback always fires first, with a bool data's own value, else true only when data is non-null.
		/// </summary>
		private void EmitAndClearCallbacks<Type>(Dictionary<IDownloadTransaction, Action<Type>> callbacks, Type data)
		{
			if (doneTransaction != null)
			{
				Action<bool> downloadedCallback;
				if (downloadedCallbacks.TryGetValue(doneTransaction, out downloadedCallback))
				{
					doneTransaction.Cleared -= OnTransactionCleared;
					downloadedCallbacks.Remove(doneTransaction);
					EventSender.SendEvent(downloadedCallback, data is bool ? (bool)(object)data : data != null);
				}
			}

			// The values are copied and every handler unsubscribed, so the dictionary is already
			// empty before any callback is sent.
			var actions = new List<Action<Type>>(callbacks.Values);
			foreach (var pair in callbacks)
			{
				pair.Key.Cleared -= OnTransactionCleared;
			}
			callbacks.Clear();
			foreach (var action in actions)
			{
				EventSender.SendEvent(action, data);
			}

			// this.callbacks is the field, whereas the parameter may be either dictionary.
			if (!this.callbacks.Any() && downloadedCallbacks.All(p => p.Key == doneTransaction))
			{
				Clear();
			}
		}

		~StackedDownloaderLoadData()
		{
			Clear();
		}
	}
}
