using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;

namespace UnityLibrary.Network
{
	/// <summary>
	/// IHttpApi over the engine's WWW, polled in a coroutine. Replies are read as in BestHttpApi
	/// (string, byte[] and Texture2D as they are, other types from JSON). Timeouts are in
	/// milliseconds.
	/// </summary>
	public class WWWApi : IHttpApi
	{
		private Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler;

		public WWWApi()
		{
			MaxRequestTimeOut = 6000;
			MaxConnectTimeOut = 5000;
			MaxLoginTimeOut = 5000;
		}

		public int MaxRequestTimeOut { get; set; }
		public int MaxConnectTimeOut { get; set; }
		public int MaxLoginTimeOut { get; set; }

		public IDownloadTransaction Get<T>(string url, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError) where T : class
		{
			return Send(HttpMethodType.Get, url, null, onValidate, onSuccess, onError);
		}

		public IDownloadTransaction Post<TReq, TResp>(string url, TReq parameter, Func<string, IHttpError> onValidate, Action<TResp> onSuccess, Action<IHttpError> onError)
		{
			string postData;
			JsonSerializer.Serialize(parameter, out postData);
			return Send(HttpMethodType.Post, url, Encoding.UTF8.GetBytes(postData ?? string.Empty), onValidate, onSuccess, onError);
		}

		public void SetGetHeadersHandler(Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler)
		{
			this.getHeadersHandler = getHeadersHandler;
		}

		private IDownloadTransaction Send<T>(HttpMethodType method, string url, byte[] postData, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
		{
			var headers = new Dictionary<string, string>();
			var extraHeaders = getHeadersHandler != null ? getHeadersHandler(method) : null;
			if (extraHeaders != null)
			{
				foreach (var header in extraHeaders)
				{
					if (!string.IsNullOrEmpty(header.Key))
					{
						headers[header.Key] = header.Value;
					}
				}
			}
			if (postData != null && !headers.ContainsKey("Content-Type"))
			{
				headers["Content-Type"] = "application/json";
			}
			var transaction = new Transaction(new WWW(url, postData, headers), postData != null ? postData.Length : 0);
			MonoCoroutineExecutor.Instance.StartCoroutine(Wait(method == HttpMethodType.Get ? "WWWApi GET" : "WWWApi POST", url, transaction, onValidate, onSuccess, onError));
			return transaction;
		}

		private IEnumerator Wait<T>(string caption, string url, Transaction transaction, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
		{
			var www = transaction.Www;
			var deadline = Time.realtimeSinceStartup + MaxRequestTimeOut / 1000f;
			while (!www.isDone)
			{
				if (transaction.IsCleared || Time.realtimeSinceStartup > deadline)
				{
					Fail(caption, url, transaction, onError, transaction.IsCleared ? HttpStatusCode.OK : HttpStatusCode.RequestTimeout, transaction.IsCleared ? "Aborted" : "Timed out");
					www.Dispose();
					yield break;
				}
				yield return null;
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				int code;
				Fail(caption, url, transaction, onError, int.TryParse(www.error.Split(' ')[0], out code) ? (HttpStatusCode)code : HttpStatusCode.SeeOther, www.error);
				yield break;
			}
			object result;
			if (typeof(T) == typeof(byte[]))
			{
				result = www.bytes;
			}
			else if (typeof(T) == typeof(Texture2D))
			{
				result = www.texture;
			}
			else
			{
				var text = www.text;
				var error = onValidate != null ? onValidate(text) : null;
				if (error != null)
				{
					Fail(caption, url, transaction, onError, error.Status, error.Error);
					yield break;
				}
				try
				{
					result = typeof(T) == typeof(string) ? text : typeof(T) == typeof(long) ? (object)long.Parse(text) : JsonSerializer.Deserialize<T>(text);
				}
				catch (Exception ex)
				{
					Fail(caption, url, transaction, onError, HttpStatusCode.SeeOther, string.Format("failed to read {0}: {1}", typeof(T).Name, ex.Message));
					yield break;
				}
			}
			transaction.StatusCode = HttpStatusCode.OK;
			EventSender.SendEvent(onSuccess, (T)result);
		}

		private static void Fail(string caption, string url, Transaction transaction, Action<IHttpError> onError, HttpStatusCode status, string error)
		{
			Debug.LogWarningFormat("{0} request '{1}' failed due to error [{2}]: '{3}'", caption, url, status, error);
			transaction.StatusCode = status;
			transaction.Error = error;
			EventSender.SendEvent(onError, (IHttpError)new HttpError(status, error));
		}

		private class Transaction : IDownloadTransaction
		{
			private readonly ulong bytesUploaded;

			public Transaction(WWW www, int bytesUploaded)
			{
				Www = www;
				this.bytesUploaded = (ulong)bytesUploaded;
			}

			public event Action<IDownloadTransaction> Cleared;

			public WWW Www { get; private set; }
			public HttpStatusCode StatusCode { get; set; }
			public bool IsCleared { get; private set; }
			public string Error { get; set; }

			public void Clear()
			{
				if (IsCleared)
				{
					return;
				}
				IsCleared = true;
				StatusCode = 0;
				EventSender.SendEvent<IDownloadTransaction>(Cleared, this);
			}

			public float Progress
			{
				get { return IsDone ? 1 : Www.progress; }
			}

			public bool IsDone
			{
				get { return StatusCode == HttpStatusCode.OK; }
			}

			public ulong BytesDownloaded
			{
				get { return Www.isDone && Www.error == null ? (ulong)Www.bytesDownloaded : 0; }
			}

			public ulong BytesUploaded
			{
				get { return bytesUploaded; }
			}
		}
	}
}
