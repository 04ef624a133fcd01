namespace UnityLibrary.Effects
{
	using System.Collections;
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Plays effect with delay.
	/// </summary>
	[AddComponentMenu("UnityLibrary/Effects/Delayed effect")]
	public sealed class DelayedEffect : Effect
	{
		/// <summary>
		/// Effect delay.
		/// </summary>
		[SerializeField]
		private float delay = 0f;
		
		/// <summary>
		/// Effect to play.
		/// </summary>
		[SerializeField]
		private Effect effect;

		/// <summary>
		/// Pending delayed start.
		/// </summary>
		private Coroutine delayedPlay;
		
		/// <summary>
		/// Overridens method.
		/// </summary>
		protected override void Awake()
		{
			this.Check("effect", this.effect != null, LogType.Warning);
			base.Awake();
		}

		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public override float Duration
		{
			get
			{
				// A negative delay counts as 0 toward the duration.
				return this.effect != null ? this.effect.Duration + Mathf.Max(0f, this.delay) : 0f;
			}
		}

		/// <summary>
		/// Overridens method
		/// </summary>
		public override void Stop()
		{
			// Stop cancels any pending delayed start before stopping the child effect.
			this.StopAllCoroutines();
			
			if (this.effect != null)
			{
				this.effect.Stop();
			}

			base.Stop();
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected override void PlayEffect()
		{
			// Replaying restarts the delay, so only one pending start exists at a time.
			if (this.delayedPlay != null)
			{
				this.StopCoroutine(this.delayedPlay);
			}
			
			if (this.effect != null)
			{
				this.effect.Stop();
			}
			
			this.delayedPlay = this.StartCoroutine(this.DepayledPlay());
		}
		
		/// <summary>
		/// Play delayed.
		/// </summary>
		/// <returns>IEnumerator instance.</returns>
		private IEnumerator DepayledPlay()
		{
			yield return new WaitForSeconds(this.delay);

			if (this.effect != null)
			{
				this.effect.Play();
			}
		}
	}
}
