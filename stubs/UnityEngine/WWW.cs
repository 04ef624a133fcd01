// Stand-in for UnityEngine's WWW (engine API, headless): real HTTP through HttpClient, and file://; the answer is
// taken over on the frame loop (the first frame after the request was made waits for it), so runs are repeatable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		static readonly List<WWW> pending = new List<WWW>();
		Task<Tuple<byte[], string, Dictionary<string, string>>> task;
		byte[] data = new byte[0];
		AssetBundle bundle;

		static WWW()
		{
			EngineLoop.FrameStarted += () =>
			{
				WWW[] due;
				lock (pending)
					due = pending.ToArray();
				foreach (var w in due)
					w.Complete();
			};
		}

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData) : this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = Fetch(url, postData, headers);
			lock (pending)
				pending.Add(this);
		}

		public string url { get; private set; }
		public bool isDone { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// Jumps from 0 straight to 1 when the answer is taken over, with none of the values in
		/// between that Unity reports during a download.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int bytesDownloaded { get { return data.Length; } }
		public byte[] bytes { get { return data; } }
		public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
		/// <summary>
		/// Always a new blank 2x2 texture, not the downloaded image that Unity decodes.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		public AssetBundle assetBundle { get { return error == null && isDone ? bundle ?? (bundle = new AssetBundle { name = url }) : null; } }
		public override bool keepWaiting { get { return !isDone; } }

		/// <summary>
		/// The version is ignored and nothing is cached, so each call makes a new request.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}




		static async Task<Tuple<byte[], string, Dictionary<string, string>>> Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				var path = new Uri(url).LocalPath;
				if (!File.Exists(path))
					return Tuple.Create(new byte[0], "Couldn't open file " + path, new Dictionary<string, string>());
				return Tuple.Create(File.ReadAllBytes(path), (string)null, new Dictionary<string, string>());
			}
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (var h in headers)
					if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
			if (postData != null && req.Content.Headers.ContentType == null)
				req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			using (var resp = await client.SendAsync(req).ConfigureAwait(false))
			{
				var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				var rh = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
				rh["STATUS"] = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
				string err = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
				return Tuple.Create(body, err, rh);
			}
		}

		void Complete()
		{
			if (isDone)
				return;
			try
			{
				var r = task.GetAwaiter().GetResult();
				data = r.Item1;
				error = r.Item2;
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
			}
			isDone = true;
			lock (pending)
				pending.Remove(this);
		}

		/// <summary>
		/// Only drops the request from the frame loop's list, so isDone stays false and the HTTP
		/// request keeps running, whereas Unity aborts the download.
		/// </summary>
		public void Dispose()
		{
			lock (pending)
				pending.Remove(this);
		}
	}

	public static class WWWAudioExtensions
	{
		public static AudioClip GetAudioClip(this WWW www)
		{
			return new AudioClip { name = www.url };
		}

	}
}
