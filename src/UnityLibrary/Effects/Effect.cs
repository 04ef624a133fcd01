namespace UnityLibrary.Effects
{
	using System.Collections;
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Provides base effect class.
	/// </summary>
	public abstract class Effect : MonoBehaviour, IEffect
	{
		/// <summary>
		/// Define previous effect handling.
		/// </summary>
		public enum PrevPlayChange
		{
			/// <summary>
			/// Interrupt previous effect.
			/// </summary>
			Interrupt = 0,

			/// <summary>
			/// Continue previous effect.
			/// </summary>
			Continue = 1,

			/// <summary>
			/// Interrupt and repeat previous effect..
			/// </summary>
			Repeat = 2
		}

		/// <summary>
		/// Defines previous effect handling.
		/// </summary>
		[SerializeField]
		protected PrevPlayChange prevPlayChange = PrevPlayChange.Interrupt;

		/// <summary>
		/// Play on Awake
		/// </summary>
		[SerializeField]
		private bool playOnAwake = false;

		/// <summary>
		/// Gets value indicating whether effect is playing.
		/// </summary>
		protected bool isPlaying = false;

		/// <summary>
		/// Gets effect playback count.
		/// </summary>
		protected int playCount = 0;

		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public abstract float Duration
		{
			get;
		}

		/// <summary>
		/// Overridens method.
		/// </summary>
		protected virtual void Awake()
		{
			if (this.playOnAwake)
			{
				this.Play();
		}				
		}
		
		/// <summary>
		/// Overridens method
		/// </summary>
		protected virtual void OnDestroy()
		{
			this.Stop();
		}
		
		/// <summary>
		/// Overridens method
		/// </summary>
		protected virtual void OnDisable()
		{
			this.Stop();
		}
		
		/// <summary>
		/// Stop effect.
		/// </summary>
		public virtual void Stop()
		{
			this.StopAllCoroutines();
			this.isPlaying = false;
			this.playCount = 0;
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected virtual void BeginPlay()
		{
			this.StartCoroutine(this.DelayedPlay());
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected virtual void PlayEffect()
		{
		}
 
		/// <summary>
		/// Overridens method
		/// </summary>
		[ContextMenu("Play")]
		public void Play()
		{
			// Coroutines cannot run on inactive objects, so Play is ignored there.
			if (!this.gameObject.activeInHierarchy)
			{// play only on active gameobjects
				return;
			}
			
			if (this.prevPlayChange == PrevPlayChange.Continue && this.isPlaying)
			{
				return;
			}
			
			// Repeat keeps earlier runs going; the playCount counter keeps isPlaying true until
			// the last run ends.
			if (this.prevPlayChange != PrevPlayChange.Repeat)
			{
				this.Stop();
			}
			
			this.BeginPlay();
		}
		
		/// <summary>
		/// Removes playing flag with delay.
		/// </summary>
		/// <returns>IEnumerator instance.</returns>
		private IEnumerator DelayedPlay()
		{
			this.isPlaying = true;
			++this.playCount;
			this.PlayEffect();
			
			// With zero duration, Continue would never block a new play, so the mode is switched
			// to Interrupt.
			if (this.Duration <= 0f && this.prevPlayChange == PrevPlayChange.Continue)
			{
				this.prevPlayChange = PrevPlayChange.Interrupt;
				Debug.LogWarning(string.Format("'{0}' Effect may not be 'Continue' due to unknown effect duration, switched to 'Interrupt'", this.name));
			}
			
			yield return new WaitForSeconds(this.Duration);
			// Each run decrements the counter. For example, two overlapping Repeat runs keep
			// isPlaying true until the second one ends.
			this.isPlaying = --this.playCount > 0;
		}		
		
	}
}
