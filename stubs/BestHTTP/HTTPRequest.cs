// Stand-in for BestHTTP's HTTPRequest: real HTTP through System.Net.Http.HttpClient; the callback runs on the game's frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
	public class HTTPRequest : IDisposable
	{
		private static HttpClient client;
		private static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
		private readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		private CancellationTokenSource abort;
		private long downloaded;
		private long downloadLength;
		private long uploaded;

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
		{
		}

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
			IsKeepAlive = HTTPManager.KeepAliveDefaultValue;
			DisableCache = HTTPManager.IsCachingDisabled;
			Timeout = TimeSpan.FromSeconds(60);
			ConnectTimeout = TimeSpan.FromSeconds(20);
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public HTTPRequestStates State { get; internal set; }
		public Exception Exception { get; internal set; }
		public HTTPResponse Response { get; internal set; }
		public TimeSpan Timeout { get; set; }
		public TimeSpan ConnectTimeout { get; set; }
		public byte[] RawData { get; set; }
		public bool IsKeepAlive { get; set; }
		public bool DisableCache { get; set; }
		public object Tag { get; set; }

		public long Downloaded { get { return Interlocked.Read(ref downloaded); } }
		public long DownloadLength { get { return Interlocked.Read(ref downloadLength); } }
		public long Uploaded { get { return Interlocked.Read(ref uploaded); } }

		internal IEnumerable<KeyValuePair<string, List<string>>> Headers
		{
			get { return headers; }
		}

		public void AddHeader(string name, string value)
		{
			List<string> values;
			if (!headers.TryGetValue(name, out values))
			{
				headers[name] = values = new List<string>();
			}
			values.Add(value);
		}

		public void SetHeader(string name, string value)
		{
			headers[name] = new List<string> { value };
		}

		public bool HasHeader(string name)
		{
			return headers.ContainsKey(name);
		}

		/// <summary>
		/// Starts the request on a worker; State, Response and Exception are set and Callback runs on the frame loop.
		/// A request may be sent again after it ended.
		/// </summary>
		public HTTPRequest Send()
		{
			abort?.Dispose();
			abort = new CancellationTokenSource();
			State = HTTPRequestStates.Queued;
			Exception = null;
			Response = null;
			Interlocked.Exchange(ref downloaded, 0);
			Interlocked.Exchange(ref downloadLength, 0);
			Interlocked.Exchange(ref uploaded, 0);
			var token = abort.Token;
			Task.Run(() => Run(token));
			return this;
		}

		public void Abort()
		{
			abort?.Cancel();
		}

		public void Dispose()
		{
			abort?.Dispose();
			abort = null;
		}

		private async Task Run(CancellationToken abortToken)
		{
			var state = HTTPRequestStates.Finished;
			HTTPResponse response = null;
			Exception exception = null;
			// This Timeout starts before the connection is made, so connecting counts against it
			// too; BestHTTP counts its Timeout only after the connection is established.
			using (var timeout = new CancellationTokenSource(Timeout))
			using (var linked = CancellationTokenSource.CreateLinkedTokenSource(abortToken, timeout.Token))
			{
				try
				{
					State = HTTPRequestStates.Processing;
					response = await Exchange(linked.Token);
				}
				catch (Exception ex) when (abortToken.IsCancellationRequested)
				{
					state = HTTPRequestStates.Aborted;
				}
				catch (Exception ex) when (timeout.IsCancellationRequested)
				{
					state = HTTPRequestStates.TimedOut;
				}
				catch (Exception ex) when (IsConnectTimeout(ex))
				{
					state = HTTPRequestStates.ConnectionTimedOut;
				}
				catch (Exception ex)
				{
					state = HTTPRequestStates.Error;
					exception = ex;
				}
			}
			PluginFrameQueue.Post(() =>
			{
				State = state;
				Response = response;
				Exception = exception;
				Callback?.Invoke(this, response);
			});
		}

		private async Task<HTTPResponse> Exchange(CancellationToken token)
		{
			using (var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri))
			{
				message.Options.Set(ConnectTimeoutKey, ConnectTimeout);
				if (RawData != null)
				{
					message.Content = new ByteArrayContent(RawData);
				}
				foreach (var header in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.Remove(header.Key);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				message.Headers.ConnectionClose = !IsKeepAlive;
				// In BestHTTP, DisableCache only keeps the request out of its local disk cache;
				// this stub has no such cache and instead asks the server not to cache by sending
				// Cache-Control: no-cache.
				if (DisableCache)
				{
					message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
				}
				using (var answer = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
				{
					Interlocked.Exchange(ref uploaded, RawData != null ? RawData.Length : 0);
					Interlocked.Exchange(ref downloadLength, answer.Content.Headers.ContentLength ?? 0);
					var body = new MemoryStream();
					using (var stream = await answer.Content.ReadAsStreamAsync(token))
					{
						var buffer = new byte[16384];
						int read;
						while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
						{
							body.Write(buffer, 0, read);
							Interlocked.Add(ref downloaded, read);
						}
					}
					return new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, body.ToArray());
				}
			}
		}

		private static HttpMethod ToHttpMethod(HTTPMethods method)
		{
			switch (method)
			{
				case HTTPMethods.Head: return HttpMethod.Head;
				case HTTPMethods.Post: return HttpMethod.Post;
				case HTTPMethods.Put: return HttpMethod.Put;
				case HTTPMethods.Delete: return HttpMethod.Delete;
				default: return HttpMethod.Get;
			}
		}

		private static bool IsConnectTimeout(Exception ex)
		{
			for (; ex != null; ex = ex.InnerException)
			{
				if (ex is ConnectTimeoutException)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// One client for the process, built from HTTPManager's settings; the connect timeout is each request's own.
		/// </summary>
		private static HttpClient Client
		{
			get
			{
				if (client == null)
				{
					var handler = new SocketsHttpHandler
					{
						MaxConnectionsPerServer = Math.Max(1, HTTPManager.MaxConnectionPerServer),
						UseCookies = HTTPManager.IsCookiesEnabled,
						AllowAutoRedirect = true,
						ConnectCallback = Connect
					};
					Interlocked.CompareExchange(ref client, new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan }, null);
				}
				return client;
			}
		}

		private static async ValueTask<Stream> Connect(SocketsHttpConnectionContext context, CancellationToken token)
		{
			TimeSpan connectTimeout;
			if (!context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out connectTimeout))
			{
				connectTimeout = TimeSpan.FromSeconds(20);
			}
			var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
			using (var limit = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				limit.CancelAfter(connectTimeout);
				try
				{
					await socket.ConnectAsync(context.DnsEndPoint, limit.Token);
					return new NetworkStream(socket, true);
				}
				catch (OperationCanceledException) when (!token.IsCancellationRequested)
				{
					socket.Dispose();
					throw new ConnectTimeoutException();
				}
				catch
				{
					socket.Dispose();
					throw;
				}
			}
		}

		private sealed class ConnectTimeoutException : Exception
		{
			public ConnectTimeoutException() : base("Connection timed out")
			{
			}
		}
	}
}
