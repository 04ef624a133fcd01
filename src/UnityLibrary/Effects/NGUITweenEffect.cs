namespace UnityLibrary.Effects
{
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Provides NGUI tween-based effects.
	/// </summary>
	public sealed class NGUITweenEffect : Effect
	{
		/// <summary>
		/// NGUI tweener.
		/// </summary>
		[SerializeField]
		private UITweener tweener;
		
		/// <summary>
		/// Overridens method.
		/// </summary>
		protected override void Awake()
		{
			this.Check("tweener", this.tweener != null, LogType.Warning);
			base.Awake();
		}
		
		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public override float Duration
		{
			get
			{
				return tweener != null ? tweener.duration : 0f;
			}
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected override void PlayEffect()
		{
			if (this.tweener != null)
			{
				// The tweener is reset first so every play starts from the beginning, not from
				// where it last stopped.
				this.tweener.ResetToBeginning();
				this.tweener.PlayForward();
			}
			
			base.PlayEffect();
		}
 
		/// <summary>
		/// Overridens method
		/// </summary>
		public override void Stop()
		{
			if (this.tweener != null)
			{
				// Stopping resets the tween to its start values, not to its end.
				this.tweener.ResetToBeginning();
			}
			
			base.Stop();
		}
	}
}
