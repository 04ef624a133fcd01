/*
 * Drives the BASS audio library: Init starts the default output device, registering first only
 * when both credentials are given and then loading libbass_aac.so, and Play opens a URL on a new
 * worker thread. Each Play and Stop raises threadId under threadLock. When a worker finishes,
 * OnStreamStarted compares the id it captured with the current one and frees the stream if a later
 * call has superseded it; otherwise it keeps and plays it. StartStream tries an HLS stream first
 * and falls back to a plain URL stream, and all logging is posted to the main thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using Un4seen.Bass;
using UnityLibrary.Additions;

namespace UnityLibrary.Audio
{
	public class AudioStreamer : IAudioStreamer
	{
		/// <summary>
		/// Pairs the BASS handle with its URL for stopping and logging.
		/// </summary>
		private class AudioStream
		{
			public AudioStream(string url, int id)
			{
				Id = id;
				Url = url;
			}

			public int Id { get; private set; }
			public string Url { get; private set; }
		}

		public event Action<AudioStreamerState> StateChanged;
		private AudioStreamerState state;

		public AudioStreamerState State
		{
			get { return state; }
			// Raises StateChanged only on a real change, so repeated Stop calls setting Waiting
			// raise it once.
			private set
			{
				if (state == value)
					return;

				state = value;

				EventSender.SendEvent(StateChanged, state);
			}
		}

		private Thread workerThread;

		private AudioStream stream;
		private BASS_CHANNELINFO info;

		public AudioStreamer()
		{
			StreamStarted += OnStreamStarted;
		}

		private event Action<string, AudioStream, int> StreamStarted;
		/// <summary>
		/// Runs on the worker thread and reports back, together with the id it was launched with,
		/// through the private StreamStarted event.
		/// </summary>
		private void StartStreamAsync(string url, int threadId)
		{
			var stream = StartStream(url);

			EventSender.SendEvent(StreamStarted, url, stream, threadId);
		}

		private void OnStreamStarted(string url, AudioStream stream, int threadId)
		{
			bool isFreshest;
			// Uses the same lock under which Play and Stop raise threadId, so a Stop cannot fall
			// between the freshness check and storing the stream.
			lock (threadLock)
			{
				// Example: Play A gets id 1; Play B's Stop makes it 2 and B gets 3. A's worker
				// reports 1, which is not 3, so its stream is freed and never played.
				isFreshest = this.threadId == threadId;
				if (!isFreshest)
				{
					StopStream(stream);
					return;
				}

				// A failed open still goes to PlayStream, which logs it and sets PlayingFailed for
				// null.
				if (stream == null)
				{
					Log(string.Format("AudioStreamer failed to start '{0}' stream due to: '{1}'", url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
				}

				this.stream = stream;
				var result = PlayStream(stream);

				State = result ? AudioStreamerState.Playing : AudioStreamerState.PlayingFailed;
			}
		}

		~AudioStreamer()
		{
			StreamStarted -= OnStreamStarted;
			Free();
		}

		private bool LoadPlagin(string file)
		{
			var result = (Bass.BASS_PluginLoad(file) != 0);
			if (!result)
			{
				Log(string.Format("AudioStreamer failed to load '{0}' plugin due to: '{1}'", file, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
			}

			return result;
		}

		/// <summary>
		/// Opens and plays on the calling thread, blocking until the connection attempt ends,
		/// unlike Play.
		/// </summary>
		private bool PlaySync(string url)
		{
			Stop();

			if (!isInitialized)
			{
				Log(string.Format("AudioStreamer failed to play '{0}' stream due to it is not initialized", url), UnityEngine.LogType.Warning);
				return false;
			}

			stream = StartStream(url);

			if (stream == null)
			{
				Log(string.Format("AudioStreamer failed to start '{0}' stream due to: '{1}'", url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
			}

			var result = PlayStream(stream);

			State = result ? AudioStreamerState.Playing : AudioStreamerState.PlayingFailed;

			return result;
		}

		/// <summary>
		/// Returns empty for no stream or when BASS cannot give info. The info object is reused
		/// across calls, and a file position other than -1 for the HLS segment marks the channel as
		/// HLS and prefixes the text.
		/// </summary>
		private string GetChanelInfo(AudioStream stream)
		{
			if (stream == null)
				return string.Empty;

			if (info == null)
			{
				info = new BASS_CHANNELINFO();
			}

			var result = Bass.BASS_ChannelGetInfo(stream.Id, info);
			if (!result)
			{
				Log(string.Format("AudioStreamer failed to get info of {0} stream for '{1}' due to: '{2}'", stream.Id, stream.Url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);

				return string.Empty;
			}

			var isHls = Bass.BASS_StreamGetFilePosition(stream.Id, BASSStreamFilePosition.BASS_FILEPOS_HLS_SEGMENT) != -1;
			return isHls ? string.Format("HLS, {0}", info.ToString()) : info.ToString();
		}

		/// <summary>
		/// Entry point in the basshls native library; the code treats a returned handle of 0 as
		/// failure.
		/// </summary>
		[DllImport("basshls", EntryPoint = "BASS_HLS_StreamCreateURL")]
		extern static private int BASS_HLS_StreamCreateURL(string url, BASSFlag flags, DOWNLOADPROC proc, IntPtr user);

		private AudioStream StartStream(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				Log("AudioStreamer failed to start stream due to url is null", UnityEngine.LogType.Warning);
				return null;
			}

			if (!isInitialized)
			{
				Log(string.Format("AudioStreamer failed to start '{0}' stream due to it is not initializes", url), UnityEngine.LogType.Warning);
				return null;
			}

			Log(string.Format("AudioStreamer trying to start stream for '{0}'...", url), UnityEngine.LogType.Log);
			int hlsStream;
			try
			{
				// If the basshls library is missing, the first call throws DllNotFoundException,
				// which is caught so the plain-stream fallback below runs.
				hlsStream = BASS_HLS_StreamCreateURL(url, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
			}
			catch (DllNotFoundException e)
			{
				// Without the HLS add-on the stream is opened as a plain URL stream below.
				Log(string.Format("AudioStreamer failed to open HLS stream due to DLL load error: '{0}'", e.Message), UnityEngine.LogType.Warning);
				hlsStream = 0;
			}

			Log(string.Format("AudioStreamer trying to get {0} stream for '{1}'...", hlsStream, url), UnityEngine.LogType.Log);
			// A handle counts as HLS only if it opened and reports an HLS segment position.
			// Otherwise it is stopped and freed (reached with handle 0 too) and the URL is
			// reopened as an ordinary network stream.
			var isHls = hlsStream != 0 && Bass.BASS_StreamGetFilePosition(hlsStream, BASSStreamFilePosition.BASS_FILEPOS_HLS_SEGMENT) != -1;
			if (!isHls)
			{
				Bass.BASS_ChannelStop(hlsStream);
				Bass.BASS_StreamFree(hlsStream);

				Log(string.Format("AudioStreamer trying to set {0} stream for '{1}'...", hlsStream, url), UnityEngine.LogType.Log);
				hlsStream = Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
			}

			if (hlsStream == 0)
			{
				return null;
			}
			else
			{
				Log(string.Format("AudioStreamer started {0} stream for '{1}'", hlsStream, url), UnityEngine.LogType.Log);
				return new AudioStream(url, hlsStream);
			}
		}

		/// <summary>
		/// Null counts as success. Free is tried even when stop fails, and the result is true only
		/// if both succeed.
		/// </summary>
		private bool StopStream(AudioStream stream)
		{
			if (stream != null)
			{
				var chanelStopResult = Bass.BASS_ChannelStop(stream.Id);
				if (!chanelStopResult)
				{
					Log(string.Format("AudioStreamer failed to stop {0} stream for '{1}' due to: '{2}'", stream.Id, stream.Url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
				}

				var streamFreeResult = Bass.BASS_StreamFree(stream.Id);
				if (!streamFreeResult)
				{
					Log(string.Format("AudioStreamer failed to free {0} stream for '{1}' due to: '{2}'", stream.Id, stream.Url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
				}

				if (chanelStopResult || streamFreeResult)
				{
					Log(string.Format("AudioStreamer stoped and freed {0} stream for '{1}'", stream.Id, stream.Url), LogType.Log);
				}

				return chanelStopResult && streamFreeResult;
			}

			return true;
		}

		/// <summary>
		/// For a stream, this sets no State and leaves that to its callers; for null, it sets
		/// PlayingFailed itself. Passing false to BASS_ChannelPlay means it does not restart from
		/// the beginning.
		/// </summary>
		private bool PlayStream(AudioStream stream)
		{
			if (stream != null)
			{
				var result = Bass.BASS_ChannelPlay(stream.Id, false);
				if (result)
				{
					var i = GetChanelInfo(stream);
					Log(string.Format("AudioStreamer playing {0} stream for '{1}' : {2}", stream.Id, stream.Url, !string.IsNullOrEmpty(i) ? i : "---"), LogType.Log);
				}
				else
				{
					Log(string.Format("AudioStreamer failed to play {0} stream for '{1}' due to: '{2}'", stream.Id, stream.Url, Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
				}

				return result;
			}

			Log("AudioStreamer failed to play null stream", UnityEngine.LogType.Warning);

			State = AudioStreamerState.PlayingFailed;
			return false;
		}

		/// <summary>
		/// Refuses a second initialization until Free has cleared isInitialized. A failed plugin
		/// load is only logged and does not fail Init.
		/// </summary>
		public bool Init(string eMail, string registrationKey)
		{
			if (!IsAvailable)
				return false;

			if (isInitialized)
			{
				Log("AudioStreamer failed to start initialization due to it is initialized", UnityEngine.LogType.Warning);
				return false;
			}

			try
			{
				if (!string.IsNullOrEmpty(eMail) && !string.IsNullOrEmpty(registrationKey))
				{
					BassNet.Registration(eMail, registrationKey);
				}

				if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero))
				{
					Log(string.Format("AudioStreamer failed initialize due to error: '{0}'", Bass.BASS_ErrorGetCode()), UnityEngine.LogType.Warning);
					return false;
				}

				Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, 1);

				LoadPlagin("libbass_aac.so");

				isInitialized = true;
				State = AudioStreamerState.Waiting;

				return true;
			}
			catch (DllNotFoundException e)
			{
				Log(string.Format("AudioStreamer failed to start initialization due to DLL load error: '{0}'", e.Message), UnityEngine.LogType.Warning);
				return false;
			}
			catch (Exception e)
			{
				Log(string.Format("AudioStreamer failed to start initialization due to error: '{0}'", e.Message), UnityEngine.LogType.Warning);
				return false;
			}
		}

		private volatile object threadLock = new object();
		/// <summary>
		/// Generation counter: a worker's stream is used only if this still equals the value
		/// captured when that worker was launched.
		/// </summary>
		private volatile int threadId = 0;

		/// <summary>
		/// Returns true as soon as the worker is launched; the real outcome arrives later as
		/// Playing or PlayingFailed through StateChanged.
		/// </summary>
		public bool Play(string url)
		{
			Stop();

			if (!isInitialized)
			{
				Log(string.Format("AudioStreamer failed to play '{0}' stream due to it is not initialized", url), UnityEngine.LogType.Warning);
				return false;
			}

			int id;
			lock (threadLock)
			{
				// Stop above already raised the counter; this second increment gives the new
				// worker an id of its own.
				id = ++threadId;
			}
			workerThread = new Thread(() => StartStreamAsync(url, id));
			// Set before Start so that Buffering cannot overwrite a Playing state the worker sets.
			State = AudioStreamerState.Buffering;
			workerThread.Start();

			return true;
		}

		public void Stop()
		{
			if (!isInitialized)
				return;

			// stop the next track available
			AudioStream oldStream;
			lock (threadLock)
			{
				// Raising the counter makes any worker still connecting free its stream on
				// arrival. The current stream is detached under the lock and stopped outside it.
				++threadId;
				oldStream = stream;
				stream = null;
			}

			StopStream(oldStream);
			State = AudioStreamerState.Waiting;
		}

		/// <summary>
		/// Returns false when not initialized; otherwise it stops, drops the cached info and
		/// returns BASS_Free's result, after which Init may run again.
		/// </summary>
		public bool Free()
		{
			if (!isInitialized)
				return false;

			Stop();

			info = null;
			isInitialized = false;

			return Bass.BASS_Free();
		}

		public float Volume
		{
			get { return Bass.BASS_GetVolume(); }
			// Clamps to the 0 to 1 range before passing it to BASS.
			set { Bass.BASS_SetVolume(Mathf.Clamp01(value)); }
		}

		public string ChannelInfo
		{
			get { return GetChanelInfo(stream); }
		}

		public bool IsPlaying
		{
			// Buffering counts as playing, so a pending connection looks active to callers.
			get { return State == AudioStreamerState.Buffering || State == AudioStreamerState.Playing; }
		}

		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		public bool IsAvailable
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Posts to the main thread so that worker-thread code can log too.
		/// </summary>
		private void Log(string message, UnityEngine.LogType type)
		{
			EventSender.SendMainThreadEvent(() =>
			{
				if (type == UnityEngine.LogType.Log)
				{
					UnityEngine.Debug.Log(message);
				}
				else if (type == UnityEngine.LogType.Warning)
				{
					UnityEngine.Debug.LogWarning(message);
				}
				else
				{
					UnityEngine.Debug.LogError(message);
				}
			});
		}

		private bool isInitialized;
	}
}
