/*
 * Replaces the HttpClient transport with the engine's WWW while keeping HttpApi's request shape
 * and reply handling. Send gathers the headers and body, wraps the WWW in a WWWTransaction and
 * starts Wait as a coroutine. Wait polls once per frame until the download finishes, the
 * transaction is cleared or the deadline passes. The coroutine already runs on the main thread, so
 * its callbacks are invoked directly rather than queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityLibrary.Additions;

namespace UnityLibrary.Network
{
	/// <summary>
	/// HttpApi over the engine's WWW, polled in a coroutine; replies are read as HttpApi reads them. Timeouts are in
	/// milliseconds.
	/// </summary>
	public class WWWApi : HttpApi
	{
		protected override IDownloadTransaction Send<T>(HttpMethodType method, string url, string postData, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
		{
			var body = postData != null ? Encoding.UTF8.GetBytes(postData) : null;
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
			// A Content-Type supplied by the caller wins; otherwise a body gets the JSON type.
			if (body != null && !headers.ContainsKey("Content-Type"))
			{
				headers["Content-Type"] = "application/json";
			}
			var transaction = new WWWTransaction(new WWW(url, body, headers), body != null ? body.Length : 0);
			MonoCoroutineExecutor.Instance.StartCoroutine(Wait(method == HttpMethodType.Get ? "WWWApi GET" : "WWWApi POST", url, transaction, onValidate, onSuccess, onError));
			return transaction;
		}

		private IEnumerator Wait<T>(string caption, string url, WWWTransaction transaction, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
		{
			var www = transaction.Www;
			// Uses real time, so a zero time scale does not stop the deadline; the default 6000 ms
			// gives 6 s.
			var deadline = Time.realtimeSinceStartup + MaxRequestTimeOut / 1000f;
			while (!www.isDone)
			{
				if (transaction.IsCleared || Time.realtimeSinceStartup > deadline)
				{
					// On abort or timeout the WWW is disposed and the coroutine ends; an abort is
					// reported as OK with the message Aborted.
					Fail(caption, url, transaction, onError, transaction.IsCleared ? HttpStatusCode.OK : HttpStatusCode.RequestTimeout, transaction.IsCleared ? "Aborted" : "Timed out");
					www.Dispose();
					yield break;
				}
				yield return null;
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				int code;
				// An error text that starts with a number, e.g. 404 Not Found, gives that status;
				// any other text gives SeeOther.
				Fail(caption, url, transaction, onError, int.TryParse(www.error.Split(' ')[0], out code) ? (HttpStatusCode)code : HttpStatusCode.SeeOther, www.error);
				yield break;
			}
			Complete(caption, url, www.bytes, www.text, transaction, onValidate, onSuccess, error => EventSender.SendEvent(onError, error));
		}

		private static void Fail(string caption, string url, Transaction transaction, Action<IHttpError> onError, HttpStatusCode status, string error)
		{
			EventSender.SendEvent(onError, Failed(caption, url, transaction, status, error));
		}

		private class WWWTransaction : Transaction
		{
			public WWWTransaction(WWW www, int bytesUploaded) : base(bytesUploaded)
			{
				Www = www;
			}

			public WWW Www { get; private set; }

			public override float Progress
			{
				// Reports WWW's partial progress until Complete or Failed sets the status to OK.
				get { return IsDone ? 1 : Www.progress; }
			}

			public override ulong BytesDownloaded
			{
				// Zero until the download ends without an error.
				get { return Www.isDone && Www.error == null ? (ulong)Www.bytesDownloaded : 0; }
			}
		}
	}
}
