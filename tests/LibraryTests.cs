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
using UnityLibrary.AssetBundles;
using UnityLibrary.Hint;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using Xunit;

namespace BelnoRix.Tests.Library
{
	// UnityLibrary's own rules: table lookups, the HTTP transaction stack, the disk-cached downloader, the popup hint queue.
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
			var secondServed = new ManualResetEventSlim();
			using (var server = new LocalServer(path =>
			{
				if (path == "/rest/second")
				{
					secondServed.Set();
					return Reply(200, "{\"n\":2}");
				}
				secondServed.Wait(5000);
				Thread.Sleep(300);
				return Reply(200, "{\"n\":1}");
			}))
			{
				var client = new TestClient(server.Url + "rest");
				var stack = client.NewStack();
				var seen = new ConcurrentQueue<string>();
				int completed = 0, success = 0, errors = 0;
				stack.Completed += s =>
				{
					// Raised on a worker thread, like the game's handlers: record first, then count.
					foreach (var r in s.Requests)
					{
						bool ok = true;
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
				Assert.Equal(new[] { "first:Completed:1", "second:Completed:2" }, seen.OrderBy(x => x));
				first.Finish(true);
				Pump(() => false, 300);
				Assert.Equal(HttpTransactionStackRequestState.Success, first.State);
				Assert.Equal(0, success);
				second.Finish(true);
				Assert.True(Pump(() => success > 0));
				Pump(() => false, 300);
				Assert.Equal(1, success);
				Assert.Equal(1, completed);
				Assert.Equal(0, errors);

				// A finished request whose stack a newer one of its group aborts before the response is committed: committed once.
				var commits = new List<string>();
				Application.logMessageReceived += (message, trace, type) =>
				{
					if (message.Contains("failed to deserialize"))
						commits.Add(message);
				};
				var older = client.NewStack();
				older.SetAbortableGroup("stack test", true);
				var finished = false;
				older.Completed += s =>
				{
					s.GetRequest("second").Finish(true);
					finished = true;
				};
				var request = client.Send(older, "second");
				Assert.True(Pump(() => finished));
				client.NewStack().SetAbortableGroup("stack test", true);
				Pump(() => false, 300);
				Assert.Equal(HttpTransactionStackRequestState.Aborted, request.State);
				Assert.Empty(commits);
			}
		}

		[Fact]
		public void AFailedRequestAbortsItsStackAndReportsItsStatusWithoutBeingResent()
		{
			using (var server = new LocalServer(path =>
			{
				if (path == "/rest/bad")
					return Reply(500, "boom");
				Thread.Sleep(1500);
				return Reply(200, "{\"n\":1}");
			}))
			{
				var client = new TestClient(server.Url + "rest");
				var stack = client.NewStack();
				var errors = new List<IHttpError>();
				var fails = new List<IHttpError>();
				int completed = 0, success = 0;
				stack.Error += errors.Add;
				stack.Fail += fails.Add;
				stack.Completed += s => completed++;
				stack.Success += () => success++;
				var bad = client.Send(stack, "bad");
				var slow = client.Send(stack, "slow");

				Assert.True(Pump(() => errors.Count > 0));
				Pump(() => false, 2500);
				Assert.Equal(HttpStatusCode.InternalServerError, Assert.Single(errors).Status);
				Assert.Equal(HttpStatusCode.InternalServerError, Assert.Single(fails).Status);
				Assert.Equal(HttpTransactionStackRequestState.Failed, bad.State);
				Assert.Equal(HttpTransactionStackRequestState.Aborted, slow.State);
				Assert.Equal(0, completed);
				Assert.Equal(0, success);
				Assert.Equal(ClientState.Failed, client.State);
				Assert.True(client.IsServeUnavailable);
				Assert.Equal(1, server.Hits["/rest/bad"]);
			}
		}

		[Fact]
		public void TheCachedDownloaderFetchesAVersionOnceThenServesItFromDisk()
		{
			var payload = Encoding.UTF8.GetBytes("bundle bytes");
			using (var server = new LocalServer(path => Tuple.Create(200, payload)))
			{
				var url = server.Url + "bundles/lobby.bin";
				ICachedHttpDownloader<byte[]> downloader = new CachedHttpDownloader<byte[]>();
				downloader.MaxDiskSpace = 1 << 20;
				byte[] fetched = null, cached = null, nextLaunch = null, version2 = null;

				downloader.LoadFromCacheOrDownload(url, 1, d => fetched = d);
				Assert.True(Pump(() => fetched != null));
				Assert.True(downloader.IsVersionCached(url, 1));
				var hit = downloader.LoadFromCacheOrDownload(url, 1, d => cached = d);
				Assert.True(hit.IsDone);
				Assert.Equal(payload, cached);
				ICachedHttpDownloader<byte[]> next = new CachedHttpDownloader<byte[]>();
				next.LoadFromCacheOrDownload(url, 1, d => nextLaunch = d);
				Assert.True(Pump(() => nextLaunch != null, 1000));
				Assert.Equal(payload, nextLaunch);
				Assert.Equal(1, server.Hits["/bundles/lobby.bin"]);

				next.LoadFromCacheOrDownload(url, 2, d => version2 = d);
				Assert.True(Pump(() => version2 != null));
				Assert.Equal(2, server.Hits["/bundles/lobby.bin"]);
			}
		}

		[Fact]
		public void HintsShowOneAtATimeByPriorityWithTaggedOnesOnlyInTheirGroup()
		{
			var log = new List<string>();
			var hints = new GameObject("hints").AddComponent<TestHints>();
			hints.IsEnabled = true;
			var b = new FakeHint("b", 5, log);
			hints.AddHint(new FakeHint("a", 1, log));
			hints.AddHint(b);
			hints.AddHint(new FakeHint("c", 9, log, "bingo"));
			hints.AddHint(new FakeHint("d", 5, log));
			hints.Group("bingo", true);
			hints.Group("bingo", false);
			hints.RemoveHint(b);

			Assert.Equal(new[] { "+a", "-a", "+b", "-b", "+c", "-c", "+b", "-b", "+d" }, log);
		}

		[Fact]
		public void AFinishedHintIsShownOnceAcrossCopiesAndControllers()
		{
			var log = new List<string>();
			var hints = new GameObject("hints").AddComponent<TestHints>();
			hints.IsEnabled = true;
			var b = new FakeHint("b", 5, log);
			var copy = new FakeHint("b", 3, log);
			var a = new FakeHint("a", 1, log);
			hints.AddHint(b);
			hints.AddHint(copy);
			hints.AddHint(a);
			hints.BlockHint(b);

			Assert.Equal(new[] { "+b", "-b", "+a" }, log);
			Assert.False(hints.CanHintBeShown(copy));
			var later = new GameObject("later").AddComponent<TestHints>();
			later.IsEnabled = true;
			Assert.False(later.CanHintBeShown(b));
			Assert.True(later.CanHintBeShown(a));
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
				Thread.Sleep(5);
			}
			return true;
		}

		static Tuple<int, byte[]> Reply(int status, string body)
		{
			return Tuple.Create(status, Encoding.UTF8.GetBytes(body));
		}

		public sealed class TestHints : PopupHintController<TestHints>
		{
			public void Group(string group, bool active)
			{
				SetGroupActivity(group, active);
			}
		}

		sealed class FakeHint : IPopupHint
		{
			readonly List<string> log;

			public FakeHint(string uid, int priority, List<string> log, params string[] tags)
			{
				Uid = uid;
				Priority = priority;
				Tags = tags;
				this.log = log;
			}

			public int Priority { get; private set; }
			public string Uid { get; private set; }
			public IEnumerable<string> Tags { get; private set; }

			public void Activate()
			{
				log.Add("+" + Uid);
			}

			public void Deactivate()
			{
				log.Add("-" + Uid);
			}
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
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				listener.Prefixes.Add(Url);
				listener.Start();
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
					_ = Task.Run(() => Answer(context));
				}
			}

			void Answer(HttpListenerContext context)
			{
				try
				{
					var path = context.Request.Url.AbsolutePath;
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
