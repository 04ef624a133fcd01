/*
 * Wraps a lazily created IAudioStreamer in a scene singleton that plays URLs from an inspector
 * list or passed in directly, can stop itself after a delay, and stops on focus loss when
 * background running is off. State events from the streamer arrive in OnStateChanged, which sends
 * its screen-sleep changes, its timed-stop cancellation and the public StateChanged event to the
 * main thread through EventSender. Each successful Play raises PlaybackId, so a caller can later
 * use StopFor to stop only its own playback. A debug GUI panel shows the channel and state and
 * lets a URL be edited and played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Extensions;

namespace UnityLibrary.Audio
{
	public class AudioStreamListener : MonoBehaviourSingletone<AudioStreamListener>, IGuiDebug
	{
		[SerializeField]
		private bool neverSleep;

		/// <summary>
		/// The e-mail and registration key are stored encoded; the AudioStreamer getter passes both
		/// through the XOR helper below before handing them to Init.
		/// </summary>
		[SerializeField]
		private string obfuscatedEMail = string.Empty;

		[SerializeField]
		private string obfuscatedRegistrationKey = string.Empty;

		[SerializeField]
		private List<string> urls = new List<string>();

		/// <summary>
		/// When true, OnApplicationFocus returns at once, so playback goes on while the application
		/// is unfocused.
		/// </summary>
		[SerializeField]
		private bool runInBackground = true;

		public int commentaryDuration = 10;
		public string forcedStreamId = string.Empty;

		public event Action<AudioStreamerState> StateChanged;

		/// <summary>
		/// Stays -1 until the first successful Play, rises by one on each success and never changes
		/// on failure.
		/// </summary>
		private int playbackId = -1;
		public int PlaybackId { get { return playbackId; } }

		private string lastUrl = string.Empty;
		/// <summary>
		/// Volatile because OnStateChanged writes it and sends its Unity work to the main thread,
		/// while the debug GUI reads it.
		/// </summary>
		private volatile string lastInfo = string.Empty;

		private IAudioStreamer audioStreamer;

		/// <summary>
		/// Built on first access, so any Play, Volume or State call creates and initializes the
		/// native streamer. The handler is subscribed before Init, so the Waiting state that Init
		/// raises already reaches OnStateChanged.
		/// </summary>
		private IAudioStreamer AudioStreamer
		{
			get
			{
				if (audioStreamer == null)
				{
					audioStreamer = new AudioStreamer();
					audioStreamer.StateChanged += OnStateChanged;
					audioStreamer.Init(ObfuscateKey(obfuscatedEMail), ObfuscateKey(obfuscatedRegistrationKey));
				}
				return audioStreamer;
			}
		}

		private void Awake()
		{
			InitSingletone(this);
		}

		/// <summary>
		/// Uses the field rather than the property, so destroying the object never creates a
		/// streamer just to free it. A sleep timeout changed by never-sleep is then put back.
		/// </summary>
		private void OnDestroy()
		{
			if (audioStreamer != null)
			{
				audioStreamer.Free();
				audioStreamer.StateChanged -= OnStateChanged;
				audioStreamer = null;
			}

			if (isSleepTimeoutChanged)
			{
				Screen.sleepTimeout = defaultSleepTimeout;
				isSleepTimeoutChanged = false;
			}
		}

		private void OnApplicationFocus(bool focusStatus)
		{
			// Does nothing when running in background, when the object is inactive, or before any
			// URL has been played.
			if (runInBackground || !gameObject.activeSelf || string.IsNullOrEmpty(lastUrl))
				return;

			// A stop caused by losing focus is remembered, and regaining focus replays lastUrl
			// only after such a stop, never after a manual Stop.
			if (!focusStatus && IsPlaying)
			{
				Stop();
				stopDueToFocusLost = true;
				return;
			}

			if (focusStatus && stopDueToFocusLost && !string.IsNullOrEmpty(lastUrl) && !IsPlaying)
			{
				stopDueToFocusLost = false;
				Play(lastUrl);
				return;
			}
		}

		/// <summary>
		/// Index of the current entry in urls; Play sets it to -1 for a URL not in the list, so the
		/// next PlayNext starts at 0.
		/// </summary>
		private int i = -1;

		/// <summary>
		/// Holds the sleep timeout saved before never-sleep set it to -1, and is only meaningful
		/// while isSleepTimeoutChanged is true.
		/// </summary>
		private int defaultSleepTimeout = -1;
		private bool stopDueToFocusLost;
		private bool isSleepTimeoutChanged;

		private void OnStateChanged(AudioStreamerState state)
		{
			// The isSleepTimeoutChanged checks inside the queued actions make repeated Buffering
			// or Playing states save the original timeout only once, instead of overwriting it
			// with -1.
			if (neverSleep)
			{
				if (state == AudioStreamerState.Buffering || state == AudioStreamerState.Playing)
				{
					EventSender.SendMainThreadEvent(() =>
					{
						if (isSleepTimeoutChanged)
							return;
						defaultSleepTimeout = Screen.sleepTimeout;
						Screen.sleepTimeout = -1;
						isSleepTimeoutChanged = true;
					});
				}
				else
				{
					EventSender.SendMainThreadEvent(() =>
					{
						if (!isSleepTimeoutChanged)
							return;
						Screen.sleepTimeout = defaultSleepTimeout;
						isSleepTimeoutChanged = false;
					});
				}

				// Leaving Buffering or Playing cancels a pending timed stop; this check sits
				// inside the neverSleep branch.
				if (state != AudioStreamerState.Buffering && state != AudioStreamerState.Playing && delayedStopCoroutine != null)
				{
					EventSender.SendMainThreadEvent(StopDelayedStopCoroutine);
				}
			}

			// Reads the field directly, since it was already created by the lazy property before
			// any event could arrive.
			lastInfo = audioStreamer.ChannelInfo;

			EventSender.SendMainThreadEvent(StateChanged, state);
		}

		public void PlayNext()
		{
			// Example with three URLs and i = 2: i becomes 3, wraps to 0, and urls[0] is played.
			// With an empty list, ElementAtOrDefault yields null and that goes to Play.
			i++;
			if (i >= urls.Count)
			{
				i = 0;
			}

			i = Mathf.Clamp(i, 0, urls.Count - 1);

			Play(urls.ElementAtOrDefault(i));
		}

		public bool Play(string url)
		{
			int playbackId;
			return Play(url, out playbackId);
		}

		/// <summary>
		/// AudioStreamer.Play returns true once its worker thread has started, so success here
		/// means buffering began, not that audio is heard. The out id is the new PlaybackId on
		/// success and -1 on failure.
		/// </summary>
		public bool Play(string url, out int playbackId)
		{
			StopDelayedStopCoroutine();

			i = urls.IndexOf(url);

			lastUrl = url;
			// Mirrors the URL into the field that the GUI edits.
			selectedUrl = lastUrl;
			lastInfo = string.Empty;
			var result = AudioStreamer.Play(url);
			if (result)
			{
				// The stream opens on a worker thread, so ChannelInfo may still be empty here;
				// OnStateChanged refreshes lastInfo when the state changes.
				lastInfo = ChannelInfo;
				// The out parameter shadows the field of the same name, hence this.
				this.playbackId++;
				playbackId = PlaybackId;
			}
			else
				playbackId = -1;

			return result;
		}

		private void StopDelayedStopCoroutine()
		{
			if (delayedStopCoroutine != null)
			{
				StopCoroutine(delayedStopCoroutine);
				delayedStopCoroutine = null;
			}
		}

		/// <summary>
		/// A duration of zero or less stops any playback and returns false. Otherwise a coroutine
		/// calls Stop after that many seconds of scaled time, as WaitForSeconds counts.
		/// </summary>
		public bool Play(string url, float duration)
		{
			StopDelayedStopCoroutine();

			if (duration <= 0f)
			{
				Stop();
				return false;
			}

			if (Play(url))
			{
				// Started only after Play, because Play cancels any pending delayed stop and would
				// cancel this one too.
				delayedStopCoroutine = StartCoroutine(DelayedStop(duration));
				return true;
			}

			return false;
		}

		private IEnumerator DelayedStop(float delay)
		{
			yield return new WaitForSeconds(delay);

			Stop();
		}

		public void Stop()
		{
			StopDelayedStopCoroutine();
			AudioStreamer.Stop();
		}

		/// <summary>
		/// Example: plays got ids 3 and then 4, so StopFor(3) does nothing and the newer playback
		/// keeps going.
		/// </summary>
		public void StopFor(int playbackId)
		{
			if (PlaybackId != playbackId)
				return;

			Stop();
		}

		private Coroutine delayedStopCoroutine;

		public float Volume
		{
			get { return AudioStreamer.Volume; }
			set { AudioStreamer.Volume = value; }
		}

		public string ChannelInfo
		{
			get { return AudioStreamer.ChannelInfo; }
		}

		public bool IsPlaying
		{
			get { return AudioStreamer.IsPlaying; }
		}

		public bool IsAvailable
		{
			get { return AudioStreamer.IsAvailable; }
		}

		public AudioStreamerState State
		{
			get { return AudioStreamer.State; }
		}

		/// <summary>
		/// XORs each character with the product-name character at the same index modulo the name's
		/// length, so a 5-character text and a 3-character name pair up as 0,1,2,0,1. Applying it
		/// twice gives back the input.
		/// </summary>
		private string ObfuscateKey(string text)
		{
			var appNameChars = Application.productName.ToCharArray();
			var textChars = text.ToCharArray();
			for (var i = 0; i < textChars.Length; i++)
			{
				textChars[i] = (char)(textChars[i] ^ appNameChars[i % appNameChars.Length]);
			}

			return new string(textChars);
		}

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUI.Box(viewport, string.Empty);

			GuiWindowFunction(viewport);
		}

		/// <summary>
		/// Rows are placed from contentHeight - 30 downward by fixed steps, and the total drop is
		/// stored back as contentHeight for the next frame. On the first frame contentHeight is 0,
		/// the drop of 15 + 7 × 30 = 225 becomes contentHeight, and from then on the URL row sits
		/// at y = 0 and the channel row at 195.
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			var content = new GUIContent();

			content.text = "AudioStreamListener";
			contentWidth = Mathf.Max(80f, contentWidth);
			var contentRect = new Rect(0f, 0f, contentWidth, contentHeight);
			float width = viewport.width - 4f;
			// Leaves room for the 2-pixel margins, the 22-pixel title and the 25-pixel button row.
			float height = viewport.height - 4f - 22f - 25f - 2f;

			var anchor = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.UpperCenter;
			GUI.Label(new Rect(viewport.x + 2f, viewport.y + 2f, width, 22f), content.text);
			GUI.skin.label.alignment = anchor;

			// Reserves 17 pixels for the vertical scrollbar when the content is taller than the
			// view.
			int space = height < contentHeight ? 17 : 0;
			contentRect.width = Mathf.Max(contentRect.width, width);
			contentRect.width -= space;
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x + 2f, viewport.y + 2f + 22f, width, height), scrollVector, new Rect(0f, 0f, contentRect.width, contentRect.height), false, false);
			float pos = contentHeight - 30f;
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			float halfWidth = (contentRect.width - 5f) / 2f;

			content.text = string.Format("Chanel = '{0}'", lastInfo);
			contentWidth = Mathf.Max(GUI.skin.label.CalcSize(content).x, contentWidth);
			GUI.Label(new Rect(0f, pos, contentRect.width, 25f), content.text);
			pos -= 15f;

			content.text = string.Format("State = '{0}'", State);
			contentWidth = Mathf.Max(GUI.skin.label.CalcSize(content).x, contentWidth);
			GUI.Label(new Rect(0f, pos, contentRect.width, 25f), content.text);
			pos -= 30f;

			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			GUI.skin.label.fontStyle = FontStyle.Italic;
			GUI.Label(new Rect(0f, pos, contentRect.width, 25f), "Info:");
			pos -= 30f;
			GUI.skin.label.fontStyle = FontStyle.Normal;

			bool restartAudioStream = false;
			GUIExtensions.GetToggle(new Rect(10f, pos, contentRect.width - 10f, 25f), "Run In Background", ref runInBackground, runInBackground);
			pos -= 30f;
			GUIExtensions.GetToggle(new Rect(10f, pos, contentRect.width - 10f, 25f), "Never sleep", ref neverSleep, neverSleep);
			pos -= 30f;
			GUIExtensions.GetString(new Rect(10f, pos, contentRect.width - 10f, 25f), "Forced Id", ref forcedStreamId, forcedStreamId);
			pos -= 30f;
			GUIExtensions.GetInt(new Rect(10f, pos, contentRect.width - 10f, 25f), "Time", ref commentaryDuration, commentaryDuration);
			pos -= 30f;
			// A true result from the URL field enables the Play button below even while a stream
			// is playing.
			if (GUIExtensions.GetString(new Rect(10f, pos, contentRect.width - 10f, 25f), "URL", ref selectedUrl, lastUrl))
			{
				restartAudioStream = true;
			}
			pos -= 30f;

			contentHeight = Mathf.Abs(pos - (contentHeight - 30f));

			GUI.EndScrollView();

			var enabled = GUI.enabled;
			// Play is enabled for that case, or when nothing is buffering or playing and a URL is
			// entered.
			GUI.enabled = restartAudioStream
				|| (!IsPlaying && !string.IsNullOrEmpty(selectedUrl));

			halfWidth = (width - 5f) / 2f;
			if (GUI.Button(new Rect(viewport.x + 2f, viewport.y + 2f + 22f + height + 2f, halfWidth, 25f), "Play"))
			{
				Play(selectedUrl);
			}

			GUI.enabled = IsPlaying;
			if (GUI.Button(new Rect(viewport.x + 2f + halfWidth + 5f, viewport.y + 2f + 22f + height + 2f, (width - 5f) / 2f, 25f), "Stop"))
			{
				Stop();
			}

			GUI.enabled = enabled;
		}

		private Vector2 guiSizeHint = new Vector2(300, 20f);
		private Vector2 scrollVector = Vector2.zero;
		private float contentHeight;
		private float contentWidth;

		private string selectedUrl = string.Empty;
	}
}
