/*
 * Sends GET and POST requests through one shared HttpClient and reports each outcome through
 * callbacks posted to the main thread. Send builds the request with an optional JSON body and the
 * caller's headers, starts a per-request cancellation timer and continues on a worker thread.
 * Cancellations, faults and non-success statuses go to Fail; successful replies go to Complete on
 * the main thread. Complete and Failed are shared with WWWApi, and both record the outcome on the
 * Transaction returned to the caller, whose Clear aborts the request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;

namespace UnityLibrary.Network
{
	/// <summary>
	/// IHttpApi over .NET's HttpClient. Like BestHttpApi: string, byte[] and Texture2D replies
	/// are returned as they are, any other type is read from JSON; callbacks run on the main
	/// thread. Timeouts are in milliseconds.
	/// </summary>
	public class HttpApi : IHttpApi
	{
		/// <summary>
		/// Shared by every instance. Its own timeout is disabled, so each request's
		/// CancellationTokenSource, set from MaxRequestTimeOut, is the only deadline.
		/// </summary>
		private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		protected Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler;

		public HttpApi()
		{
			// In milliseconds: 6000 gives each request 6 s.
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
			// A null serialization result still sends an empty body, so the request carries
			// content with the JSON content type.
			return Send(HttpMethodType.Post, url, postData ?? string.Empty, onValidate, onSuccess, onError);
		}

		public void SetGetHeadersHandler(Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler)
		{
			this.getHeadersHandler = getHeadersHandler;
		}

		protected virtual IDownloadTransaction Send<T>(HttpMethodType method, string url, string postData, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
		{
			EventSender.InitMainThreadEvents();
			// Bytes uploaded are the UTF-8 length of the body, e.g. 7 for {"a":1}.
			var transaction = new Transaction(postData != null ? Encoding.UTF8.GetByteCount(postData) : 0);
			var caption = method == HttpMethodType.Get ? "HttpApi GET" : "HttpApi POST";
			HttpRequestMessage request;
			try
			{
				request = new HttpRequestMessage(method == HttpMethodType.Get ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new StringContent(postData, Encoding.UTF8, "application/json");
				}
				var headers = getHeadersHandler != null ? getHeadersHandler(method) : null;
				if (headers != null)
				{
					foreach (var header in headers)
					{
						// Headers the request accepts are added directly. A header the request
						// collection refuses, such as Content-Type, is moved to the content
						// headers and replaces the one StringContent set. Without a body, such a
						// header is dropped.
						if (!string.IsNullOrEmpty(header.Key) && !request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
						{
							request.Content.Headers.Remove(header.Key);
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures while building the request, such as a malformed URL, are reported with
				// SeeOther and nothing is sent.
				Fail(caption, url, transaction, onError, HttpStatusCode.SeeOther, ex.Message);
				return transaction;
			}
			transaction.Cancellation.CancelAfter(TimeSpan.FromMilliseconds(MaxRequestTimeOut));
			client.SendAsync(request, transaction.Cancellation.Token).ContinueWith(task =>
			{
				if (task.IsCanceled || task.IsFaulted)
				{
					// Clear cancels the same token as the timer, so IsCleared tells an abort from
					// a timeout. An abort is reported with status OK and the message Aborted, a
					// timeout with RequestTimeout, and any other fault with SeeOther.
					var aborted = transaction.IsCleared;
					var message = aborted ? "Aborted" : task.IsCanceled ? "Timed out" : task.Exception.GetBaseException().Message;
					Fail(caption, url, transaction, onError, aborted ? HttpStatusCode.OK : task.IsCanceled ? HttpStatusCode.RequestTimeout : HttpStatusCode.SeeOther, message);
					return;
				}
				using (var response = task.Result)
				{
					// Blocks this worker thread, not the main one, until the body is read.
					var data = response.Content.ReadAsByteArrayAsync().Result;
					transaction.BytesDownloaded = (ulong)data.Length;
					var text = Encoding.UTF8.GetString(data);
					if (!response.IsSuccessStatusCode)
					{
						// The body of a failed reply is appended to the reason phrase, e.g. Not
						// Found // 'text'.
						Fail(caption, url, transaction, onError, response.StatusCode, string.IsNullOrEmpty(text) ? response.ReasonPhrase : string.Format("{0} // '{1}'", response.ReasonPhrase, EventSender.NormalizeMessage(text)));
						return;
					}
					// Complete runs on the main thread because it may create a Texture2D and it
					// calls onSuccess; its fail callback queues onError again.
					EventSender.SendMainThreadEvent(() => Complete(caption, url, data, text, transaction, onValidate, onSuccess,
						error => EventSender.SendMainThreadEvent(onError, error)));
				}
			});
			return transaction;
		}

		/// <summary>
		/// Reads the reply as T (string, byte[] and Texture2D as they are, any other type from JSON) and hands it to
		/// onSuccess, or the validation's or reading's error to fail.
		/// </summary>
		protected static void Complete<T>(string caption, string url, byte[] data, string text, Transaction transaction, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> fail)
		{
			object result;
			// byte[] and Texture2D replies skip onValidate, which only ever receives the text.
			if (typeof(T) == typeof(byte[]))
			{
				result = data;
			}
			else if (typeof(T) == typeof(Texture2D))
			{
				var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				// An image that cannot be decoded gives a null result, which still reaches
				// onSuccess as a success.
				result = texture.LoadImage(data) ? texture : null;
			}
			else
			{
				var error = onValidate != null ? onValidate(text) : null;
				if (error != null)
				{
					fail(Failed(caption, url, transaction, error.Status, error.Error));
					return;
				}
				try
				{
					// A long is parsed from the bare text. A malformed number or malformed JSON
					// throws, and the exception is reported with SeeOther.
					result = typeof(T) == typeof(string) ? text : typeof(T) == typeof(long) ? (object)long.Parse(text) : JsonSerializer.Deserialize<T>(text);
				}
				catch (Exception ex)
				{
					fail(Failed(caption, url, transaction, HttpStatusCode.SeeOther, string.Format("failed to read {0}: {1}", typeof(T).Name, ex.Message)));
					return;
				}
			}
			// Marks the transaction done (IsDone true, Progress 1) before onSuccess runs.
			transaction.StatusCode = HttpStatusCode.OK;
			EventSender.SendEvent(onSuccess, (T)result);
		}

		private static void Fail(string caption, string url, Transaction transaction, Action<IHttpError> onError, HttpStatusCode status, string error)
		{
			EventSender.SendMainThreadEvent(onError, Failed(caption, url, transaction, status, error));
		}

		/// <summary>
		/// Logs the warning, stores the status and message on the transaction, and wraps them in
		/// the HttpError that the callbacks receive.
		/// </summary>
		protected static IHttpError Failed(string caption, string url, Transaction transaction, HttpStatusCode status, string error)
		{
			Debug.LogWarningFormat("{0} request '{1}' failed due to error [{2}]: '{3}'", caption, url, status, error);
			transaction.StatusCode = status;
			transaction.Error = error;
			return new HttpError(status, error);
		}

		protected class Transaction : IDownloadTransaction
		{
			public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();
			private readonly ulong bytesUploaded;

			public Transaction(long bytesUploaded)
			{
				this.bytesUploaded = (ulong)bytesUploaded;
			}

			public event Action<IDownloadTransaction> Cleared;

			public HttpStatusCode StatusCode { get; set; }
			public bool IsCleared { get; private set; }
			public string Error { get; set; }
			public virtual ulong BytesDownloaded { get; set; }

			/// <summary>
			/// A second call returns at once. Otherwise StatusCode is reset, the token is cancelled
			/// so a pending Send reports the request as aborted, and Cleared is raised.
			/// </summary>
			public void Clear()
			{
				if (IsCleared)
				{
					return;
				}
				IsCleared = true;
				StatusCode = 0;
				Cancellation.Cancel();
				EventSender.SendEvent<IDownloadTransaction>(Cleared, this);
			}

			public virtual float Progress
			{
				// Only 0 or 1, because this transport tracks no partial progress.
				get { return IsDone ? 1 : 0; }
			}

			public bool IsDone
			{
				get { return StatusCode == HttpStatusCode.OK; }
			}

			public ulong BytesUploaded
			{
				get { return bytesUploaded; }
			}
		}
	}
}
