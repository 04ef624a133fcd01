// Stand-in for the game server's live-odds socket: activation by {token, eventID}, then the race's odds history while it runs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	public partial class Server
	{
		public static readonly TimeSpan OddsInterval = TimeSpan.FromSeconds(2);

		private async Task LiveOdds(HttpListenerContext context)
		{
			if (context.Request.Url.AbsolutePath.Trim('/') != "liveodds")
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
			var buffer = new byte[4096];
			var message = new MemoryStream();
			long eventId = 0;
			var sent = false;
			try
			{
				var receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping.Token);
				while (socket.State == WebSocketState.Open && !stopping.IsCancellationRequested)
				{
					JsonObject answer = null;
					if (await Task.WhenAny(receive, Task.Delay(OddsInterval, stopping.Token)) == receive)
					{
						var result = await receive;
						if (result.MessageType == WebSocketMessageType.Close)
						{
							await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, stopping.Token);
							break;
						}
						message.Write(buffer, 0, result.Count);
						if (result.EndOfMessage)
						{
							lock (Sync)
								answer = Activate(Encoding.UTF8.GetString(message.ToArray()), ref eventId);
							sent = false;
							message.SetLength(0);
						}
						receive = socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping.Token);
					}
					else if (eventId != 0)
					{
						lock (Sync)
						{
							Tick();
							var live = Races[eventId].StatusAt(Now) == RaceStatus.Live || Races[eventId].StatusAt(Now) == RaceStatus.Started;
							if (live || !sent)
								answer = Odds(Races[eventId], live);
							sent = true;
						}
					}
					if (answer != null)
						await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(answer.ToJsonString())), WebSocketMessageType.Text, true, stopping.Token);
				}
			}
			catch (Exception)
			{
				// The client went away or the server stops.
			}
			socket.Dispose();
		}

		/// <summary>The token must be one that customers/live-token-request gave out. The answer is a bare status (the client takes a
		/// message without "oddsHistory" as the activation); the odds follow on the next tick.</summary>
		private JsonObject Activate(string text, ref long eventId)
		{
			JsonObject request = null;
			try
			{
				request = JsonNode.Parse(text) as JsonObject;
			}
			catch (JsonException)
			{
			}
			var token = request != null ? Text(request["token"]) : null;
			if (string.IsNullOrEmpty(token) || !Players.Values.Any(p => p.LiveToken == token))
				return Status("UNAUTHORIZED", "Unknown live odds token");
			if (!Races.TryGetValue(Long(request["eventID"]?["itemID"]), out var race))
				return Status("NOT_FOUND", "Unknown event");
			eventId = race.Id;
			return Ok();
		}

		/// <summary>While the race runs each runner's price drifts a step (seeded); the history point is stamped in seconds since the server started.</summary>
		private JsonObject Odds(Race race, bool drift)
		{
			var time = (long)(Now - started).TotalSeconds;
			if (drift)
				race.Runners.ForEach(r => r.Num = Math.Max(1, r.Num + race.OddsWalk.Next(-1, 2)));
			var history = race.Runners.Select(r => new JsonObject
			{
				["participantID"] = r.Id, ["history"] = new JsonArray(new JsonObject { ["num"] = r.Num, ["denum"] = r.Den, ["time"] = time })
			});
			return Ok().With("oddsHistory", new JsonObject { ["participantHistory"] = Array(history) });
		}
	}
}
