namespace UnityLibrary.Effects
{
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Provides animation-based effects.
	/// </summary>
	public sealed class AnimationEffect : Effect
	{
		/// <summary>
		/// Animation to play.
		/// </summary>
		[SerializeField]
		private Animation animationToPlay;
		
		/// <summary>
		/// Overridens method.
		/// </summary>
		protected override void Awake()
		{
			this.Check("animationToPlay", this.animationToPlay != null, LogType.Warning);
			
			// Continue is not allowed because Animation.Play restarts the animation anyway.
			if (this.prevPlayChange == PrevPlayChange.Continue)
			{
				this.prevPlayChange = PrevPlayChange.Interrupt;
				Debug.LogWarning(string.Format("'{0}' AnimationEffect may not be 'Continue', switched to 'Interrupt'", this.name));
			}

			base.Awake();
		}

		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public override float Duration
		{
			get
			{
				// Returns 0 when there is no animation or clip, which ends isPlaying right away.
				return this.animationToPlay != null && this.animationToPlay.clip != null ? this.animationToPlay.clip.length : 0f;
			}
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected override void PlayEffect()
		{
			if (this.animationToPlay == null)
			{
				return;
			}

			this.animationToPlay.Play();
		}
 
		/// <summary>
		/// Overridens method
		/// </summary>
		public override void Stop()
		{
			if (this.animationToPlay != null)
			{
				this.animationToPlay.Stop();
			}
		}
	}
}
