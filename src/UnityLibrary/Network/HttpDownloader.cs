/**
 * @file HttpDownloader.cs
 * @brief Contains HttpDownloader class and HttpDownloader.Transaction internal class
 */

using System;
using UnityEngine;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Threading;
using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using System.Collections.Generic;
using static UnityLibrary.Additions.EventSender;

namespace UnityLibrary.Network {
	/// <summary>
	/// Downloads and converts binaries via HTTP in main thread
	/// </summary>
	public abstract class HttpDownloader
	{
		private const bool LoadDownloadedAssetBundlesFromFiles = true;

		/// <summary>
		/// Handles downloaded data
		/// </summary>
		protected virtual void OnDataDownloaded(string url, uint version, byte[] data, HttpDownloader.Transaction transaction, Action<bool, string> callback) { SendEvent(callback, true, null); }

		/// <summary>
		/// Converts downloaded data to requested type
		/// </summary>
		protected static bool ConvertData<T>(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool loadToRAM, byte[] data, HttpDownloader.Transaction transaction) where T : class
		{
			// A null buffer returns false without invoking either callback, so the caller hears
			// nothing about this request.
			if (data == null) { return false; }
			T obj = null;

			// Picks the conversion by exact type match: Texture2D is decoded as an image,
			// AssetBundle is handed to Unity's async loader, byte[] is passed through unchanged,
			// and any other type goes through the binary formatter with RestrictedBinder.
			if (AreTypesEqual<T, Texture2D>())
			{
				obj = CreateTexture2D(data) as T;
			}
			else if (AreTypesEqual<T, AssetBundle>()) {
				// When loadToRAM is set, callbacks fire later from the LoadAssetBundle coroutine.
				// Otherwise onDownloaded gets true and onLoaded gets null straight away, with no
				// bundle created. A null request is still stored because
				// SetAssetBundleCreateRequest clears needABRequest, which lets Transaction.IsDone
				// become true.
				if (loadToRAM) {
					var request = CreateAssetBundle(url, data, onLoaded as Action<AssetBundle>, onDownloaded);
					transaction.SetAssetBundleCreateRequest(request);
				} else {
					transaction.SetAssetBundleCreateRequest(null/*cache loaded AssetBundles manually*/);
					SendEvent(onDownloaded, true);
					SendEvent(onLoaded, obj);
				}
				return true;
			}
			else if (AreTypesEqual<T, byte[]>()) {
				obj = data as T;
			}
			else {
				// An exception thrown by Deserialize, including the SerializationException from
				// RestrictedBinder, is not caught here and leaves ConvertData before any callback
				// runs.
				obj = ByteArrayToObject(data) as T;
			}

			// A failed image decode or a cast mismatch leaves obj null. That is reported as
			// onDownloaded(false) and onLoaded(null).
			if (obj == null) {
				Debug.LogWarningFormat("HttpDownloader failed to download {0} at '{1}' url due to error: '{2}'", typeof(T), url, "Failed to deserialize data");
			}

			SendEvent(onDownloaded, obj != null);
			SendEvent(onLoaded, obj);
			return data != null;
		}

		/// <summary>
		/// Called when created Transaction receiving binary data
		/// </summary>
		protected void OnSuccess<T>(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool loadToRAM, byte[] data, HttpDownloader.Transaction transaction) where T : class {

			// OnDataDownloaded is a hook that may save the bytes and report a file path. The
			// default reports (true, null), which sends conversion down the in-memory path.
			OnDataDownloaded(url, version, data, transaction, (ok, path) => { ConvertDownloadedData<T>(url, version, onLoaded, onDownloaded, loadToRAM, data, transaction, ok, path); });
		}

		private bool ConvertDownloadedData<T>(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool loadToRAM, byte[] data, HttpDownloader.Transaction transaction, bool ok, string dataFilePath) where T : class
		{
			// The file path is used only when the hook reported success and a non-empty path. Any
			// other result falls back to the bytes already in memory.
			if (ok && !string.IsNullOrEmpty(dataFilePath)) {
				return ConvertDataFromFile<T>(url, version, onLoaded, onDownloaded, loadToRAM, transaction, dataFilePath, true);
			}
			return ConvertData<T>(url, version, onLoaded, onDownloaded, loadToRAM, data, transaction);
		}

		/// <summary>
		/// Converts downloaded data to requested type
		/// </summary>
		protected static bool ConvertDataFromFile<T>(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool loadToRAM, HttpDownloader.Transaction transaction, string dataFilePath, bool loadFromFile) where T : class
		{
			// With loadFromFile set, AssetBundles are opened with LoadFromFileAsync by path
			// instead of being read into a byte array first.
			if (loadFromFile && AreTypesEqual<T, AssetBundle>()) {
                if (FileHelper.FileExists(dataFilePath))
                {
					return ConvertData<T>(url, version, onLoaded, onDownloaded, loadToRAM, dataFilePath, transaction);
                }
                else {
					Debug.LogWarningFormat("CachedHttpDownloader failed to load data for '{0}' (v{1})", url, version);
					return false;
                }

			}

			if (FileHelper.ReadFromFile(dataFilePath, out byte[] data))
			{
				return ConvertData<T>(url, version, onLoaded, onDownloaded, loadToRAM, data, transaction);
			}
			else {
				Debug.LogWarningFormat("CachedHttpDownloader failed to load data for '{0}' (v{1})", url, version);
				return false;
			}
		}

		/// <summary>
		/// File-based counterpart of ConvertData. It returns false without callbacks when the file
		/// is missing, loads AssetBundles by path, and reads the file for every other type.
		/// </summary>
		private static bool ConvertData<T>(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool loadToRAM, string dataFilePath, HttpDownloader.Transaction transaction) where T : class
		{
			if (!FileHelper.FileExists(dataFilePath)) {
				return false;
			}

			T obj = null;
			if (AreTypesEqual<T, AssetBundle>()) {
				if (loadToRAM) {
					var request = CreateAssetBundle(url, dataFilePath, onLoaded as Action<AssetBundle>, onDownloaded);
					transaction.SetAssetBundleCreateRequest(request);
				} else {
					transaction.SetAssetBundleCreateRequest(null/*cache loaded AssetBundles manually*/);
					SendEvent(onDownloaded, true);
					SendEvent(onLoaded, obj);
				}
				return true;
			}

			if (FileHelper.ReadFromFile(dataFilePath, out byte[] data))
			{
				// The true passed as loadToRAM has no effect, because only the AssetBundle branch
				// reads it and that branch has already returned.
				return ConvertData<T>(url, version, onLoaded, onDownloaded, true, data, transaction);
			}

			Debug.LogWarningFormat("HttpDownloader failed to convert data for '{0}' (v{1})", url, version);
			return false;
		}

		/// <summary>
		/// Handles occured error while downloading data on Transaction
		/// </summary>
		protected static void OnError<T>(string url, Action<T> onLoaded, Action<bool> onDownloaded, IHttpError error)
		{
			// The error object is not used. Both callbacks simply get failure values: false, and
			// default(T), which is null for reference types.
			SendEvent(onDownloaded, false);
			SendEvent(onLoaded, default(T));
		}

		private static Texture2D CreateTexture2D(byte[] data)
		{
			// The 0x0 size is a placeholder. LoadImage resizes the texture to the decoded image,
			// and it returns false for data it cannot decode, which becomes a null result.
			Texture2D tex2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			if (!tex2d.LoadImage(data)) { return null; }
			return tex2d;
		}

		/// <summary>
		/// Create AssetBundle from byte array data
		/// </summary>
		protected static AssetBundleCreateRequest CreateAssetBundle(string url, byte[] data, Action<AssetBundle> onLoaded, Action<bool> onDownloaded) {
			return CreateAssetBundle(url, AssetBundle.LoadFromMemoryAsync(data), onLoaded, onDownloaded);
		}

		/// <summary>
		/// Create AssetBundle from file
		/// </summary>
		protected static AssetBundleCreateRequest CreateAssetBundle(string url, string dataFilePath, Action<AssetBundle> onLoaded, Action<bool> onDownloaded) {
			return CreateAssetBundle(url, AssetBundle.LoadFromFileAsync(dataFilePath), onLoaded, onDownloaded);
		}

		/// <summary>
		/// Create AssetBundle from request
		/// </summary>
		private static AssetBundleCreateRequest CreateAssetBundle(string url, AssetBundleCreateRequest request, Action<AssetBundle> onLoaded, Action<bool> onDownloaded) {
			// Scene activation is turned off on the request. The returned request lets the
			// Transaction wait on its isDone before reporting completion.
			request.allowSceneActivation = false;
			MonoCoroutineExecutor.Instance.StartCoroutine(LoadAssetBundle(url, request, onLoaded, onDownloaded));
			return request;
		}

		private static AssetBundle CreateAssetBundle(byte[] data)
		{
			AssetBundle bundle = AssetBundle.LoadFromMemory(data);
			return bundle;
		}

		/// <summary>
		/// Runs as a coroutine on MonoCoroutineExecutor and checks isDone once per frame. The
		/// logged time runs from the first coroutine step until completion. A null bundle is routed
		/// to OnError, so both callbacks report failure.
		/// </summary>
		private static IEnumerator LoadAssetBundle(string url, AssetBundleCreateRequest assetBundleCreateRequest, Action<AssetBundle> onLoaded, Action<bool> onDownloaded) {
			var time = DateTime.UtcNow;
			while (!assetBundleCreateRequest.isDone) { yield return null; }
			if (assetBundleCreateRequest.assetBundle == null) {
				OnError<AssetBundle>(url, onLoaded, onDownloaded, new HttpError("Failed to load AssetBundle"));
			} else {
				Debug.LogFormat("HttpDownloader loaded in {0:0.000} secs '{1}' AssetBundle to RAM", (DateTime.UtcNow - time).TotalSeconds, url);
				SendEvent(onDownloaded, true);
				SendEvent(onLoaded, assetBundleCreateRequest.assetBundle);
			}
		}

		/// <summary>
		/// Does type T1 is equal to type T2
		/// </summary>
		protected static bool AreTypesEqual<T1, T2>() {
			return typeof(T1) == typeof(T2);
		}

		private static object ByteArrayToObject(byte[] data) {
			using (MemoryStream memStream = new MemoryStream()) {
				BinaryFormatter binForm = new BinaryFormatter();
				binForm.Binder = new RestrictedBinder();
				memStream.Write(data, 0, data.Length);
				memStream.Seek(0, SeekOrigin.Begin);
				object obj = binForm.Deserialize(memStream);
				return obj;
			}
		}

		/// <summary>
		/// Limits which types the binary formatter may build. A name that Type.GetType cannot
		/// resolve, or a disallowed type, throws instead of returning a type.
		/// </summary>
		private sealed class RestrictedBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName) {
				Type type = Type.GetType(typeName + ", " + assemblyName);
				if (type == null || !IsAllowed(type)) { throw new SerializationException("Type is not allowed: " + typeName); }
				return type;
			}

			private static bool IsAllowed(Type type) {
				// Arrays and List<> are judged by their element type. For example, int[] and
				// List<int> pass because int is primitive, while a delegate element type fails.
				if (type.IsArray) { return IsAllowed(type.GetElementType()); }
				if (typeof(Delegate).IsAssignableFrom(type)) { return false; }
				if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)) { return true; }
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) { return IsAllowed(type.GetGenericArguments()[0]); }
				string asm = type.Assembly.GetName().Name;
				// Remaining types must be marked serializable and must come from an assembly other
				// than the core library, System, System.*, netstandard or mscorlib. A
				// [Serializable] class in the game's own assembly passes; a serializable framework
				// type that is not listed above does not.
				return type.IsSerializable && type.Assembly != typeof(object).Assembly && asm != "System" && !asm.StartsWith("System.") && asm != "netstandard" && asm != "mscorlib";
			}
		}

		/// <summary>
		/// Download transaction containg all needed download, bundle create and thread operations
		/// </summary>
		protected class Transaction : IDownloadTransaction
		{
			/// <summary>
			/// Wrapped HTTP transaction that supplies progress, error and byte counts.
			/// </summary>
			private IDownloadTransaction downloadTransaction;
			private AssetBundleCreateRequest assetBundleCreateRequest;
			private Thread workerThread;
			private bool isDone;
			/// <summary>
			/// When true, Clear also clears the wrapped HTTP transaction.
			/// </summary>
			private bool isDirrect;
			/// <summary>
			/// While true, IsDone stays false until SetAssetBundleCreateRequest is called, even
			/// after the HTTP part has finished.
			/// </summary>
			private bool needABRequest;

			public Transaction(bool isDone, bool isDirect, bool needABRequest) {
				this.isDone = isDone;
				this.isDirrect = isDirect;
				this.needABRequest = needABRequest;
			}

			/// <summary>
			/// The finalizer runs Clear, so Cleared can also be raised during garbage collection.
			/// </summary>
			~Transaction() {
				Clear();
			}

			public void SetDownloadTransaction(IDownloadTransaction downloadTransaction) {
				this.downloadTransaction = downloadTransaction;
			}

			public void SetAssetBundleCreateRequest(AssetBundleCreateRequest assetBundleCreateRequest) {

				this.needABRequest = false;
				this.assetBundleCreateRequest = assetBundleCreateRequest;
			}

			public void SetWorkerThread(Thread workerThread) {
				this.workerThread = workerThread;
			}

			/// <summary>
			/// Clears data
			/// </summary>
			public void Clear() {
				// Forcing isDone makes IsDone and Progress report completion after clearing, even
				// though the wrapped transaction is gone.
				isDone = true;

				var oldTransaction = downloadTransaction;
				downloadTransaction = null;
				assetBundleCreateRequest = null;

				// .NET has no Thread.Abort: a running cache write is left to finish.
				workerThread = null;

				if (isDirrect && oldTransaction != null) {
					oldTransaction.Clear();
				}

				SendEvent(Cleared, this);
			}

			float IDownloadTransaction.Progress {
				// Reports 1 when done, otherwise the HTTP progress, and 0 when nothing is wrapped.
				get { return IsDone ? 1 : downloadTransaction != null ? downloadTransaction.Progress : 0; }
			}

			public bool IsDone {
				get {
					// Done if cleared, or if all of these hold: HTTP finished, bundle creation
					// either not needed and absent or present and finished, and no live worker
					// thread. For example, a bundle download with its HTTP finished but no request
					// set yet (needABRequest true) is not done.
					return isDone ||
					(downloadTransaction != null
					 && downloadTransaction.IsDone
					 && (!needABRequest && assetBundleCreateRequest == null || assetBundleCreateRequest != null && assetBundleCreateRequest.isDone)
					 && (workerThread == null || !workerThread.IsAlive));
				}
			}

			string IDownloadTransaction.Error {
				get { return downloadTransaction != null ? downloadTransaction.Error : null; }
			}

			ulong IDownloadTransaction.BytesDownloaded {
				get { return downloadTransaction != null ? downloadTransaction.BytesDownloaded : 0; }
			}

			ulong IDownloadTransaction.BytesUploaded {
				get { return downloadTransaction != null ? downloadTransaction.BytesUploaded : 0; }
			}

			/// <summary>
			/// Occurs when transaction is cleared
			/// </summary>
			public event Action<IDownloadTransaction> Cleared;
		}
	}



	/// <summary>
	/// Buffered HTTP Downloader
	/// </summary>
	public class BufferedHttpDownloaderBase<T> : HttpDownloader, IBufferedHttpDownloader<T> where T : class
	{
		/// <summary>
		/// A single static API instance is shared by every downloader instance and every T.
		/// </summary>
		private static IHttpApi api = new BestHttpApi();
		private StackedDownloader<T, HttpDownloader.Transaction> stackedDownloader;

		public BufferedHttpDownloaderBase() {
			// StackedDownloader receives three callbacks: one to start downloads, one to make
			// placeholder transactions, and one to attach the real HTTP transaction to a
			// placeholder.
			this.stackedDownloader = new StackedDownloader<T, HttpDownloader.Transaction>(Download, CreateTransaction, SetDownloadTransaction);
		}

		private HttpDownloader.Transaction CreateTransaction(bool isDone)
		{
			// Placeholder transactions are non-direct, so clearing one leaves the wrapped HTTP
			// transaction alone.
			return new Transaction(isDone, false, false);
		}

		private void SetDownloadTransaction(HttpDownloader.Transaction transaction, IDownloadTransaction downloadTransaction) {
			if (transaction != null) {
				transaction.SetDownloadTransaction(downloadTransaction);
			}
		}

		/// <summary>
		/// Starts downloading specified data
		/// </summary>
		protected IDownloadTransaction Download(string url, uint version, StackedDownloaderLoadData<T> loadData)
		{
			// An empty URL yields null and no request is sent.
			if (string.IsNullOrEmpty(url)) { return null; }

			bool isAssetBundle = IsOfType<AssetBundle>();
			HttpDownloader.Transaction transaction = new HttpDownloader.Transaction(false, true, isAssetBundle);
			IDownloadTransaction downloadTransaction = api.Get<byte[]>(url, null, (d) =>
			{
				// Success and error handlers are passed to SendMainThreadEvent before they touch
				// Unity objects. HasLoadedCallback serves as loadToRAM, so an AssetBundle is only
				// loaded into memory when someone waits for it.
				SendMainThreadEvent(() => { OnSuccess<T>(url, version, loadData.EmitLoaded, loadData.EmitDownloaded, loadData.HasLoadedCallback, d, transaction); });
			}, (e) =>
			{
				SendMainThreadEvent(() => { OnError<T>(url, loadData.EmitLoaded, loadData.EmitDownloaded, e); });
			});

			// Only AssetBundles get the wrapping Transaction, so their IsDone also covers bundle
			// creation. Other types return the raw HTTP transaction.
			if (isAssetBundle) {
				transaction.SetDownloadTransaction(downloadTransaction);
				return transaction;
			}

			return downloadTransaction;
		}

		/// <summary>
		/// Adds downloading to queue
		/// </summary>
		protected IDownloadTransaction AddDownloading(string url, uint version, Action<T> onLoaded, Action<bool> onDownloaded, bool isBuffered, int priority = 0)
		{
			return stackedDownloader.AddDownloading(url, version, onLoaded, onDownloaded, isBuffered, priority);
		}

		/// <summary>
		/// Always starts a non-buffered request with no downloaded callback.
		/// </summary>
		IDownloadTransaction IBufferedHttpDownloader<T>.Download(string url, uint version, Action<T> onLoaded, int priority) {
			return AddDownloading(url, version, onLoaded, null, false, priority);
		}

		/// <summary>
		/// Same as Download, but with isBuffered set so StackedDownloader may serve a buffered
		/// result.
		/// </summary>
		IDownloadTransaction IBufferedHttpDownloader<T>.LoadFromBufferOrDownload(string url, uint version, Action<T> onLoaded, int priority) {
			return AddDownloading(url, version, onLoaded, null, true, priority);
		}

		void IBufferedHttpDownloader<T>.RemoveFromBuffer(string url, uint version) {
			stackedDownloader.RemoveFromBuffer(url, version);
		}


		/// <summary>
		/// Compares the class's type parameter T against T2, for example
		/// IsOfType&lt;AssetBundle&gt;() in Download.
		/// </summary>
		protected static bool IsOfType<T2>() {
			return AreTypesEqual<T, T2>();
		}
	}
}
