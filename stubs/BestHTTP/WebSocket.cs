// Stand-in for BestHTTP's WebSocket: a System.Net.WebSockets.ClientWebSocket whose events are raised on the game's frame loop.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP.WebSocket
{
	public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
	public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
	public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
	public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);
	public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);

	public class WebSocket
	{
		private ClientWebSocket socket;
		private CancellationTokenSource life;
		private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
		private int closedRaised;

		public OnWebSocketOpenDelegate OnOpen;
		public OnWebSocketMessageDelegate OnMessage;
		public OnWebSocketBinaryDelegate OnBinary;
		public OnWebSocketClosedDelegate OnClosed;
		public OnWebSocketErrorDelegate OnError;
		public OnWebSocketErrorDescriptionDelegate OnErrorDesc;

		public WebSocket(Uri uri)
		{
			InternalRequest = new HTTPRequest(uri);
		}

		/// <summary>
		/// The upgrade request: its Uri, headers and Timeout are used by Open; a refused upgrade leaves its Response.
		/// </summary>
		public HTTPRequest InternalRequest { get; private set; }

		public bool IsOpen
		{
			get { return socket != null && socket.State == WebSocketState.Open; }
		}

		public void Open()
		{
			socket = new ClientWebSocket();
			socket.Options.CollectHttpResponseDetails = true;
			foreach (var header in InternalRequest.Headers)
			{
				socket.Options.SetRequestHeader(header.Key, string.Join(", ", header.Value));
			}
			life = new CancellationTokenSource();
			closedRaised = 0;
			InternalRequest.State = HTTPRequestStates.Processing;
			Task.Run(() => Run(socket, life.Token));
		}

		public void Send(string message)
		{
			SendFrame(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
		}

		public void Send(byte[] buffer)
		{
			SendFrame(buffer, WebSocketMessageType.Binary);
		}

		/// <summary>
		/// Starts the closing handshake (1000); OnClosed follows. Closing a socket that is still connecting cancels it.
		/// </summary>
		public void Close()
		{
			var current = socket;
			if (current == null)
			{
				return;
			}
			if (current.State != WebSocketState.Open)
			{
				life?.Cancel();
				if (current.State == WebSocketState.Closed || current.State == WebSocketState.Aborted)
				{
					RaiseClosed(1000, "Bye!");
				}
				return;
			}
			Task.Run(async () =>
			{
				try
				{
					using (var limit = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
					{
						await current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", limit.Token);
					}
				}
				catch (Exception)
				{
					life?.Cancel();
				}
			});
		}

		private void SendFrame(byte[] data, WebSocketMessageType type)
		{
			var current = socket;
			if (current == null || current.State != WebSocketState.Open)
			{
				return;
			}
			Task.Run(async () =>
			{
				await sending.WaitAsync();
				try
				{
					await current.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
				}
				catch (Exception ex)
				{
					RaiseError(ex, "Sending failed: " + ex.Message);
				}
				finally
				{
					sending.Release();
				}
			});
		}

		private async Task Run(ClientWebSocket current, CancellationToken token)
		{
			using (var timeout = new CancellationTokenSource(InternalRequest.Timeout))
			using (var connect = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token))
			{
				try
				{
					await current.ConnectAsync(InternalRequest.Uri, connect.Token);
				}
				catch (Exception ex)
				{
					var status = (int)current.HttpStatusCode;
					var response = status != 0 ? new HTTPResponse(status, current.HttpStatusCode.ToString(), null) : null;
					if (token.IsCancellationRequested)
					{
						Post(() => InternalRequest.State = HTTPRequestStates.Aborted);
						RaiseClosed(1000, "Bye!");
					}
					else if (timeout.IsCancellationRequested)
					{
						Post(() => { InternalRequest.State = HTTPRequestStates.TimedOut; InternalRequest.Response = response; });
						RaiseError(null, "Opening the connection timed out");
					}
					else
					{
						Post(() => { InternalRequest.State = HTTPRequestStates.Error; InternalRequest.Exception = ex; InternalRequest.Response = response; });
						RaiseError(ex, response != null ? string.Format("The server refused the upgrade: {0} {1}", response.StatusCode, response.Message) : "Opening the connection failed: " + ex.Message);
					}
					return;
				}
			}
			Post(() =>
			{
				InternalRequest.State = HTTPRequestStates.Finished;
				InternalRequest.Response = new HTTPResponse(101, "Switching Protocols", null);
				OnOpen?.Invoke(this);
			});
			await Receive(current, token);
		}

		private async Task Receive(ClientWebSocket current, CancellationToken token)
		{
			var buffer = new byte[16384];
			var message = new MemoryStream();
			try
			{
				while (true)
				{
					var frame = await current.ReceiveAsync(new ArraySegment<byte>(buffer), token);
					if (frame.MessageType == WebSocketMessageType.Close)
					{
						if (current.State == WebSocketState.CloseReceived)
						{
							await current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
						}
						RaiseClosed((ushort)(current.CloseStatus ?? WebSocketCloseStatus.NormalClosure), current.CloseStatusDescription ?? string.Empty);
						return;
					}
					message.Write(buffer, 0, frame.Count);
					if (!frame.EndOfMessage)
					{
						continue;
					}
					var data = message.ToArray();
					message.SetLength(0);
					if (frame.MessageType == WebSocketMessageType.Text)
					{
						var text = Encoding.UTF8.GetString(data);
						Post(() => OnMessage?.Invoke(this, text));
					}
					else
					{
						Post(() => OnBinary?.Invoke(this, data));
					}
				}
			}
			catch (Exception ex)
			{
				if (token.IsCancellationRequested)
				{
					RaiseClosed(1000, "Bye!");
				}
				else
				{
					RaiseError(ex, "The connection failed: " + ex.Message);
					RaiseClosed(1006, ex.Message);
				}
			}
			finally
			{
				current.Dispose();
			}
		}

		private void RaiseError(Exception ex, string reason)
		{
			Post(() =>
			{
				OnError?.Invoke(this, ex);
				OnErrorDesc?.Invoke(this, reason);
			});
		}

		private void RaiseClosed(ushort code, string reason)
		{
			if (Interlocked.Exchange(ref closedRaised, 1) == 0)
			{
				Post(() => OnClosed?.Invoke(this, code, reason));
			}
		}

		private static void Post(Action action)
		{
			PluginFrameQueue.Post(action);
		}
	}
}
