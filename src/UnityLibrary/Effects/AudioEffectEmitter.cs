namespace UnityLibrary.Effects
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityLibrary.Extensions;
	
	/// <summary>
	/// Plays audio on playing already playing audio.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class AudioEffectEmitter : MonoBehaviour
	{
		/// <summary>
		/// Audio to play.
		/// </summary>
		[SerializeField]
		private AudioSource audioToPlay;
		
		/// <summary>
		/// Tracking audio.
		/// </summary>
		private AudioSource trackingAudioSource;
		
		/// <summary>
		/// Time to emit audio list.
		/// </summary>
		[SerializeField]
		private List<float> emitTimeList = new List<float>();

		/// <summary>
		/// Cached current playback time.
		/// </summary>
		private float currentPlaybackTime = -1f;
		
		/// <summary>
		/// Awake is called when the script instance is being loaded.
		/// </summary>
		private void Awake()
		{
			this.trackingAudioSource = this.GetComponent<AudioSource>();
			this.Check("audio", this.trackingAudioSource != null, LogType.Warning);
			this.Check("emitTimeList", this.emitTimeList.Any(), LogType.Warning);
			
			if (this.Check("audioSource", this.audioToPlay != null, LogType.Warning))
			{
				this.audioToPlay.playOnAwake = false;
				this.audioToPlay.loop = false;
			}
		}
		
		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		private void Update()
		{
			if (this.audioToPlay == null || this.trackingAudioSource == null)
			{
				return;
			}

			if (this.trackingAudioSource.isPlaying)
			{
				// Emission is checked only when the playback time has moved, to avoid repeating
				// work on a paused source.
				if (this.trackingAudioSource.time != this.currentPlaybackTime)
				{
					this.TryToPlay(this.trackingAudioSource.time);
				}
			}
			else
			{
				if (this.audioToPlay.isPlaying)
				{
					this.audioToPlay.Stop();
				}
			}
			
			this.currentPlaybackTime = this.trackingAudioSource.time;
		}

		/// <summary>
		/// Trying to emit audio.
		/// </summary>
		/// <param name="playbackTime">Current playback time.</param>
		private void TryToPlay(float playbackTime)
		{
			if (this.audioToPlay == null || this.audioToPlay.clip == null)
			{
				return;
			}
			
			foreach (var emitTime in this.emitTimeList)
			{
				// The emitter plays only while the tracked time falls inside an emit window. For
				// example, emit time 2 with a 1.5 s clip covers times 2 to 3.5.
				if (playbackTime >= emitTime && playbackTime < emitTime + this.audioToPlay.clip.length)
				{
					if (!this.audioToPlay.isPlaying)
					{
						this.audioToPlay.Play();
						// Play starts first and time is set afterwards, seeking to the point where
						// the window was entered, so a late frame stays in sync.
						this.audioToPlay.time = Mathf.Max(0f, playbackTime - emitTime);
					}
						
					// The first matching window wins; later entries in the list are not checked.
					return;
				}
			}

			if (this.audioToPlay.isPlaying)
			{
				this.audioToPlay.Stop();
			}
		}
	}
}
