namespace UnityLibrary.Effects
{
	using UnityEngine;
	using UnityLibrary.Extensions;
	
	/// <summary>
	/// Provides light-based effects.
	/// </summary>
	public sealed class LightEffect : Effect
	{
		/// <summary>
		/// Saves initial light intensity.
		/// </summary>
		private float initialLigthIntensity;
		
		/// <summary>
		/// Determines intensity values scale (by default, -less than 0 means no scaling).
		/// </summary>
		[SerializeField]
		private float ligthIntensityScale = -1f;		

		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public override float Duration
		{
			get
			{
				return 0f;
			}
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected override void PlayEffect()
		{
			this.initialLigthIntensity = RenderSettings.ambientIntensity;
			// With the default scale of -1, the intensity becomes negative.
			RenderSettings.ambientIntensity = RenderSettings.ambientIntensity * this.ligthIntensityScale;
		}

		/// <summary>
		/// Overridens method
		/// </summary>
		public override void Stop()
		{
			// Intensity is restored only when the saved value is positive, so an effect that never
			// played leaves the settings alone.
			if (this.initialLigthIntensity > 0)
			{
				RenderSettings.ambientIntensity = this.initialLigthIntensity;
			}
			
			// Stop does not call base.Stop, so isPlaying and playCount are left unchanged here.
			this.initialLigthIntensity = 0;
		}
	}
}
