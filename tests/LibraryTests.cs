/*
 * Tests UnityLibrary's table lookups and its HTTP transaction stack, the latter against a real
 * loopback server. Each HTTP test starts a LocalServer whose handler turns a request path into a
 * status and a JSON body, points a TestClient at it, adds named requests to a stack with Send, and
 * then steps the engine with Pump until the stack's events have changed test-local counters. The
 * stack tests also order the server's answers on purpose, holding one reply back or never sending
 * it, to check when Completed, Success and Error fire.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using Xunit;

namespace BelnoRix.Tests.Library
{
	// UnityLibrary's own rules: table lookups, the HTTP transaction stack.
	public class LibraryTests : GameTest
	{
		[Fact]
		public void TablesAreFoundByIdByInfoTypeAndBySportMapping()
		{
			var tables = TablesManager.Instance;

			Assert.Equal("Blue", tables.GetRecord<ColorRecord.Info>(2).Name);
			Assert.Equal("Ireland", tables.GetRecord<CountryTable, CountryRecord.Info>(2).Name);
			Assert.Null(tables.GetRecord<CountryTable, CountryRecord.Info>(99));
			Assert.Null(tables.GetRecord<CountryTable, CountryRecord.Info>(-1));
			// Two tables hold shirts: only the sport mapping tells them apart (jumping reuses trotting's, greyhounds have none).
			Assert.Null(tables.GetRecord<JockeyShirtRecord.Info>(2));
			Assert.Equal("silk_stripes", tables.GetRecord<JockeyShirtRecord.Info>(2, SportEventType.HorseRacing).SpriteName);
			Assert.Equal("trot_silk_stripes", tables.GetRecord<JockeyShirtRecord.Info>(2, SportEventType.Trotting).SpriteName);
			Assert.Equal("trot_silk_stripes", tables.GetRecord<JockeyShirtRecord.Info>(2, SportEventType.Jumping).SpriteName);
			Assert.Null(tables.GetRecord<JockeyShirtRecord.Info>(2, SportEventType.Greyhounds));
			Assert.Equal(new[] { "Bay", "Chestnut", "Grey", "Black" }, tables.GetRecords<CompetitorColorationRecord.Info>(SportEventType.HorseRacing).Select(r => r.Name));
		}

		[Fact]
		public void AStackCompletesOnceAllHaveAnsweredAndSucceedsOnceAllAreFinished()
		{
			// The first request's answer waits for this signal, so the second request is always
			// answered first.
			var secondServed = new ManualResetEventSlim();
			using (var server = new LocalServer(path =>
			{
				if (path == "/rest/second")
				{
					secondServed.Set();
					return Reply(200, "{\"n\":2}");
				}
				// Waits up to 5 s for the second request to be served, then 300 ms more, so the
				// first answer arrives last and Completed must wait for both.
				secondServed.Wait(5000);
				Thread.Sleep(300);
				return Reply(200, "{\"n\":1}");
			}))
			{
				var client = new TestClient(server.Url + "rest");
				var stack = client.NewStack();
				var seen = new ConcurrentQueue<string>();
				// completed is raised with Interlocked from the worker thread; success and errors
				// are only read after pumping.
				int completed = 0, success = 0, errors = 0;
				stack.Completed += s =>
				{
					// Raised on a worker thread, like the game's handlers: record first, then count.
					foreach (var r in s.Requests)
					{
						bool ok = true;
						// n stays -1 for any request that is not in the Completed state, which
						// would show up in the sorted check below.
						var n = r.State == HttpTransactionStackRequestState.Completed ? r.GetValue<IReadDataSerializer>().ReadIntFromSerializer("n", ref ok) : -1;
						seen.Enqueue(r.Key + ":" + r.State + ":" + n);
					}
					Interlocked.Increment(ref completed);
				};
				stack.Success += () => success++;
				stack.Error += e => errors++;
				var first = client.Send(stack, "first");
				var second = client.Send(stack, "second");

				Assert.True(Pump(() => completed > 0));
				// Sorted so the check does not depend on the order of s.Requests.
				Assert.Equal(new[] { "first:Completed:1", "second:Completed:2" }, seen.OrderBy(x => x));
				first.Finish(true);
				// A plain 300 ms wait, since the condition never holds: it gives the stack time to
				// raise Success too early if it would.
				Pump(() => false, 300);
				Assert.Equal(HttpTransactionStackRequestState.Success, first.State);
				Assert.Equal(0, success);
				second.Finish(true);
				Assert.True(Pump(() => success > 0));
				Pump(() => false, 300);
				// After another wait, Success and Completed have each fired exactly once for the
				// whole stack.
				Assert.Equal(1, success);
				Assert.Equal(1, completed);
				Assert.Equal(0, errors);

				// A finished request whose stack a newer one of its group aborts before the response is committed: committed once.
				var commits = new List<string>();
				// Collects any "failed to deserialize" log message; the test expects none once the
				// older stack is aborted.
				Application.logMessageReceived += (message, trace, type) =>
				{
					if (message.Contains("failed to deserialize"))
						commits.Add(message);
				};
				var older = client.NewStack();
				older.SetAbortableGroup("stack test", true);
				var olderErrors = 0;
				older.Error += e => olderErrors++;
				var finished = false;
				older.Completed += s =>
				{
					// The request is finished from inside Completed, before the newer stack of the
					// same group exists.
					s.GetRequest("second").Finish(true);
					finished = true;
				};
				var request = client.Send(older, "second");
				Assert.True(Pump(() => finished));
				// A new stack joining the same abortable group is what aborts the older one.
				client.NewStack().SetAbortableGroup("stack test", true);
				Pump(() => false, 300);
				Assert.Equal(HttpTransactionStackRequestState.Aborted, request.State);
				Assert.Empty(commits);
				// The aborted stack tells its caller.
				Assert.Equal(1, olderErrors);
			}
		}

		[Fact]
		public void ARequestTheServerLeavesUnansweredFailsAfterTheClientsRequestTimeout()
		{
			using (var server = new LocalServer(path =>
			{
				// The reply takes 15 s, past Pump's 12 s limit, so only the client's own timeout
				// can raise Error.
				Thread.Sleep(15000);
				return Reply(200, "{}");
			}))
			{
				var client = new TestClient(server.Url + "rest");
				var stack = client.NewStack();
				IHttpError error = null;
				stack.Error += e => error = e;
				var clock = Stopwatch.StartNew();
				client.Send(stack, "silent");

				// 6.5 seconds, the client's request timeout.
				Assert.True(Pump(() => error != null, 12000));
				// The lower bound of 6 s shows the error did not come early.
				Assert.InRange(clock.Elapsed.TotalSeconds, 6, 12);
			}
		}

		// Steps frames (with real time for the network and file threads) until done, or the time runs out.
		static bool Pump(Func<bool> done, int milliseconds = 10000)
		{
			var clock = Stopwatch.StartNew();
			while (!done())
			{
				if (clock.ElapsedMilliseconds > milliseconds)
					return false;
				EngineLoop.Step();
				// The short sleep gives the network and file threads real time between frames.
				Thread.Sleep(5);
			}
			return true;
		}

		static Tuple<int, byte[]> Reply(int status, string body)
		{
			return Tuple.Create(status, Encoding.UTF8.GetBytes(body));
		}

		// A client like the game's: each command is a POST read through a serializer into a stack request; failures fail the client.
		sealed class TestClient : SerializableHttpClient
		{
			readonly string url;

			public TestClient(string url)
			{
				this.url = url;
			}

			protected override string AppURL { get { return url; } }

			protected override IDictionary<string, string> SetHeaders(HttpMethodType methodType)
			{
				return new Dictionary<string, string> { { "Content-Type", "application/json" } };
			}

			public IHttpTransactionStack NewStack()
			{
				var stack = new HttpTransactionStack();
				stack.Fail += OnFail;
				return stack;
			}

			public IHttpTransactionStackRequest Send(IHttpTransactionStack stack, string command)
			{
				var request = stack.Add<IReadDataSerializer>(command);
				// The transaction is attached to the request that Add created; the caller gets
				// that request back to inspect or Finish.
				request.Transaction = DoAsyncPostWithSerializer(command, command, new Dictionary<string, string> { { "user", "u1" } }, null, request, false);
				return request;
			}
		}

		// An HTTP server on 127.0.0.1 for one test: answers each request from the handler and counts hits by path; stops on Dispose or after a minute.
		sealed class LocalServer : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			readonly Func<string, Tuple<int, byte[]>> handler;
			readonly CancellationTokenSource life = new CancellationTokenSource(TimeSpan.FromMinutes(1));
			public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
			public readonly string Url;

			public LocalServer(Func<string, Tuple<int, byte[]>> handler)
			{
				this.handler = handler;
				// Binding port 0 lets the OS pick a free port, which is read and released so
				// HttpListener can take it.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				listener.Prefixes.Add(Url);
				listener.Start();
				// Dispose or the one-minute limit closes the listener, which makes the pending
				// GetContextAsync throw and Accept return.
				life.Token.Register(() => listener.Close());
				Task.Run(Accept);
			}

			async Task Accept()
			{
				while (!life.IsCancellationRequested)
				{
					HttpListenerContext context;
					try
					{
						context = await listener.GetContextAsync();
					}
					catch (Exception)
					{
						return;
					}
					// Each request is answered on its own task, so a handler that blocks, as the
					// stack test's does, does not stop the next request from being accepted.
					_ = Task.Run(() => Answer(context));
				}
			}

			void Answer(HttpListenerContext context)
			{
				try
				{
					var path = context.Request.Url.AbsolutePath;
					// Hits are counted before the handler runs, so a request whose handler never
					// returns is still counted.
					Hits.AddOrUpdate(path, 1, (k, n) => n + 1);
					var reply = handler(path);
					context.Response.StatusCode = reply.Item1;
					context.Response.ContentLength64 = reply.Item2.Length;
					context.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}

			public void Dispose()
			{
				life.Cancel();
			}
		}
	}
}
