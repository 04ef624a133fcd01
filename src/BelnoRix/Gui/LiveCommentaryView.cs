/*
 * Shows a live audio commentary button for one race and starts or stops the stream through the
 * shared AudioStreamListener singleton. Show stores the race, and UpdateView works out a stream id
 * from the race, then MiscData, then the listener's forced id, and turns it into a URL with
 * Constants. The button appears once the race is within the listener's commentaryDuration minutes
 * of its start, and it stays enabled only until the start. A coroutine re-runs UpdateView at the
 * next of those two moments. Listener state events and UpdateStateView keep the playing and
 * buffering indicators in step with the stream.
 */
using System.Collections;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Audio;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
	public class LiveCommentaryView : View
	{
		/// <summary>
		/// Active only while this view has asked for commentary and the listener is buffering or
		/// playing.
		/// </summary>
		[SerializeField]
		private GameObject showOnPlay;

		/// <summary>
		/// Toggled opposite to hideOnBuffering: shown only while this view's commentary is
		/// buffering.
		/// </summary>
		[SerializeField]
		private GameObject showOnBuffering;

		[SerializeField]
		private GameObject hideOnBuffering;

		[SerializeField]
		private EventButton commentaryButton;

		[Inject]
		public IHPTablesManager Tables
		{
			get; set;
		}

		[Inject]
		public IMiscData MiscData
		{
			get; set;
		}

		[Inject]
		public Constants Constants
		{
			get; set;
		}

		[Inject]
		public IDateTimeProvider DateTimeProvider
		{
			get; set;
		}

		[Inject]
		public ShowToastSignal ShowToastSignal
		{
			get; set;
		}

		[Inject]
		public IAnalyticsManager AnalyticsManager
		{
			get; set;
		}

		/// <summary>
		/// Last race given to Show; OnEnable and DelayedUpdateView reuse it.
		/// </summary>
		private IRaceInfo raceInfo;

		/// <summary>
		/// When true, UpdateView treats a stream already running in the listener as this view's own
		/// playback.
		/// </summary>
		private bool attachedToPlaing;

		/// <summary>
		/// Whether this view has requested playback; the listener's real state is read separately
		/// through IsPlaing.
		/// </summary>
		private bool isCommentaryPlaying;

		/// <summary>
		/// Empty means no stream; UpdateView rebuilds it every time and Hide clears it.
		/// </summary>
		private string streamUrl = string.Empty;

		/// <summary>
		/// Set when Show runs before Start, so the first UpdateView waits until injection and Start
		/// have run.
		/// </summary>
		private bool showOnStart;

		private bool initialized;

		protected override void Awake()
		{
			base.Awake();

			// Checks

			this.Check("showOnPlay", this.showOnPlay != null);
			if (this.Check("commentaryButton", this.commentaryButton != null))
			{
				this.commentaryButton.Clicked += this.OnCommentaryButtonClicked;
			}

			// Subscribe events

			if(AudioStreamListener.Initialized)
			{
				// Subscribes only if the listener already exists at Awake; state changes are not
				// received otherwise.
				AudioStreamListener.Instance.StateChanged += this.OnAudioStreamerStateChanged;
			}
		}

		protected override void OnDestroy()
		{
			if (this.commentaryButton != null)
			{
				this.commentaryButton.Clicked -= this.OnCommentaryButtonClicked;
			}

			if (AudioStreamListener.Initialized)
			{
				AudioStreamListener.Instance.StateChanged -= this.OnAudioStreamerStateChanged;
			}

			base.OnDestroy();
		}

		/// <summary>
		/// The flag is cleared before StopCommentary, so on PlayingFailed the listener's Stop is
		/// skipped and only the indicators and a toast are updated.
		/// </summary>
		private void OnAudioStreamerStateChanged(AudioStreamerState state)
		{
			if (!this.gameObject.activeInHierarchy)
			{
				return;
			}

			if (this.isCommentaryPlaying)
			{
				if (state == AudioStreamerState.PlayingFailed)
				{
					this.isCommentaryPlaying = false;
					this.StopCommentary();

					if (this.ShowToastSignal != null)
					{
						this.ShowToastSignal.Dispatch("Failed to play live commentary!");
					}
				}
				else
				{
					this.UpdateStateView();
				}
			}
		}

		/// <summary>
		/// Returns the listener's Play result; with an empty URL the flag keeps its previous value.
		/// </summary>
		private bool PlayCommentary()
		{
			if (!this.gameObject.activeSelf)
			{
				return false;
			}

			if (!AudioStreamListener.Initialized || !AudioStreamListener.Instance.IsAvailable)
			{
				return false;
			}

			if (!string.IsNullOrEmpty(this.streamUrl))
			{
				this.isCommentaryPlaying = AudioStreamListener.Instance.Play(this.streamUrl);
			}

			this.UpdateStateView();

			return this.isCommentaryPlaying;
		}

		/// <summary>
		/// Calls the listener's Stop only if this view started playback; when the listener is
		/// unavailable, nothing changes at all.
		/// </summary>
		private void StopCommentary()
		{
			if (!AudioStreamListener.Initialized || !AudioStreamListener.Instance.IsAvailable)
			{
				return;
			}

			if (this.isCommentaryPlaying)
			{
				AudioStreamListener.Instance.Stop();
			}

			this.isCommentaryPlaying = false;

			this.UpdateStateView();
		}

		/// <summary>
		/// Plays if this view has not requested playback or the listener has stopped buffering or
		/// playing (for example after the stream ended); otherwise it stops.
		/// </summary>
		private void OnCommentaryButtonClicked()
		{
			if (!AudioStreamListener.Initialized || !AudioStreamListener.Instance.IsAvailable)
			{
				return;
			}

			if (!string.IsNullOrEmpty(this.streamUrl))
			{
				if (!isCommentaryPlaying || !IsPlaing)
				{
					this.PlayCommentary();

					this.TrackPlayCommentary(this.raceInfo);
				}
				else
				{
					this.StopCommentary();
				}
			}
			else
			{
				this.StopCommentary();
			}
		}

		/// <summary>
		/// Seconds until the race starts, negative once it has begun, truncated by the int cast.
		/// </summary>
		private void TrackPlayCommentary(IRaceInfo raceInfo)
		{
			if (this.AnalyticsManager == null || this.DateTimeProvider == null || raceInfo == null)
			{
				return;
			}

			this.AnalyticsManager.TrackLiveCommentaryPlayEvent(
				(int)(raceInfo.StartTime - this.DateTimeProvider.UtcNow).TotalSeconds);
		}

		public void Show(IRaceInfo raceInfo, bool attachedToPlaing)
		{
			if (!gameObject.activeSelf)
			{
				return;
			}

			this.raceInfo = raceInfo;
			this.attachedToPlaing = attachedToPlaing;

			// Before Start the values are only stored; Start applies them.
			if (!this.initialized)
			{
				this.showOnStart = true;
				return;
			}

			this.UpdateView(raceInfo, attachedToPlaing);
		}

		protected override void Start()
		{
			base.Start();

			this.initialized = true;

			if (this.showOnStart)
			{
				this.showOnStart = false;
				this.UpdateView(this.raceInfo, this.attachedToPlaing);
			}
		}

		/// <summary>
		/// Unity stops coroutines when the object is deactivated, so re-enabling recomputes the
		/// view and reschedules the delayed update.
		/// </summary>
		private void OnEnable()
		{
			if (this.raceInfo != null)
			{
				this.UpdateView(this.raceInfo, this.attachedToPlaing);
			}
		}

		private void UpdateView(IRaceInfo raceInfo, bool attachedToPlaing)
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}

			// Cancels any pending DelayedUpdateView so that only the schedule computed below
			// remains.
			this.StopAllCoroutines();

			string streamId = raceInfo != null ? raceInfo.StreamUrlId : "-1";

			// With a race, an empty id or "-1" falls back to MiscData; with no race the id is
			// "-1", so it always falls back.
			if (raceInfo != null && string.IsNullOrEmpty(streamId) || streamId == "-1")
			{
				// meeting.streamUrlId has priority for --1 value. it means that that races for the meeting stream is empty and we has to 
				// use streamUrlId from misc
				streamId = this.MiscData.StreamUrlId;
			}

			if (raceInfo != null)
			{
				// The listener's forced id is used only when a race exists and no id was found.
				if (string.IsNullOrEmpty(streamId) || streamId == "-1")
				{
					// Debug force commentary usage
					if (AudioStreamListener.Initialized && AudioStreamListener.Instance.IsAvailable)
					{
						streamId = AudioStreamListener.Instance.forcedStreamId;
					}
				}
			}

			this.streamUrl = string.Empty;

			if (!string.IsNullOrEmpty(streamId) && streamId != "-1")
			{
				this.streamUrl = this.Constants.GetStreamUrl(streamId);
			}

			bool shouldBeVisible = AudioStreamListener.Initialized 
				&& AudioStreamListener.Instance.IsAvailable && !string.IsNullOrEmpty(this.streamUrl) && raceInfo != null;

			// Example: a start 900 s away and commentaryDuration 10 give timeToShow 900 - 600 =
			// 300, so the button stays hidden for 300 more seconds.
			float timeToStart = shouldBeVisible && raceInfo != null ? (float)((raceInfo.StartTime - DateTimeProvider.UtcNow).TotalSeconds) : 0f;
			float timeToShow = shouldBeVisible && raceInfo != null ? 
				timeToStart - AudioStreamListener.Instance.commentaryDuration * 60 : 0f;
			
			bool needToShow = shouldBeVisible && timeToShow <= 0 && timeToStart > 0;
			
			if (attachedToPlaing)
			{
				// Adopts a stream that is already buffering or playing, so the indicators and
				// button toggle treat it as this view's playback.
				if (!this.isCommentaryPlaying && IsPlaing)
				{
					this.isCommentaryPlaying = true;
		
				}

				attachedToPlaing = false;
			}

			// Outside the window, for example once the race has started, running commentary is
			// stopped.
			if (this.isCommentaryPlaying && !needToShow)
			{
				this.StopCommentary();
			}

			// Active from the window's opening onward, even after the start; the enabled state
			// below limits clicks to the time before the start.
			commentaryButton.SetActive(shouldBeVisible && timeToShow <= 0);
			
			if (this.commentaryButton != null)
			{
				this.commentaryButton.Button.SetButtonEnabled(needToShow);
			}

			this.UpdateStateView();

			if (gameObject.activeInHierarchy)
			{
				// Schedules the next recheck: first the window opening, then the race start (to
				// disable the button). In the example above it runs at 300 s, then 600 s later.
				if (shouldBeVisible && timeToShow > 0)
				{
					StartCoroutine(this.DelayedUpdateView(timeToShow));
				}
				else if (shouldBeVisible && timeToStart > 0)
				{
					StartCoroutine(this.DelayedUpdateView(timeToStart));
				}
			}
		}

		/// <summary>
		/// Buffering is shown only for this view's own request; otherwise hideOnBuffering stays
		/// visible.
		/// </summary>
		private void UpdateStateView()
		{
			showOnPlay.SetActive(isCommentaryPlaying && IsPlaing);

			bool shouldPlayCommentary = AudioStreamListener.Initialized 
				&& AudioStreamListener.Instance.IsAvailable && this.isCommentaryPlaying && (AudioStreamListener.Instance.State == AudioStreamerState.Buffering);

			showOnBuffering.SetActive(shouldPlayCommentary);
			hideOnBuffering.SetActive(!shouldPlayCommentary);
		}

		/// <summary>
		/// Clears the URL and pending updates before stopping, so no delayed UpdateView brings the
		/// button back.
		/// </summary>
		public void Hide()
		{
			this.streamUrl = string.Empty;
			this.StopAllCoroutines();
			commentaryButton.SetActive(false);
			this.StopCommentary();
		}

		/// <summary>
		/// True whenever the listener is buffering or playing, whoever started the stream.
		/// </summary>
		private bool IsPlaing
		{
			get
			{
				return AudioStreamListener.Initialized && AudioStreamListener.Instance.IsAvailable && (AudioStreamListener.Instance.State == AudioStreamerState.Buffering || 
					AudioStreamListener.Instance.State == AudioStreamerState.Playing);
			}
		}

		/// <summary>
		/// Reads the stored fields rather than captured values, so a race set by a later Show is
		/// used.
		/// </summary>
		private IEnumerator DelayedUpdateView(float delay)
		{
			yield return new WaitForSeconds(delay);

			this.UpdateView(this.raceInfo, this.attachedToPlaing);
		}
	}
}
