namespace UnityLibrary.Effects
{
	using System.Linq;
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Provides coomposite effect.
	/// </summary>
	public sealed class CompositeEffect : Effect
	{
		/// <summary>
		/// Effect list.
		/// </summary>
		[SerializeField]
		private Effect[] effects;

		/// <summary>
		/// Overridens method.
		/// </summary>
		protected override void Awake()
		{
			this.Check("effects", this.effects != null && this.effects.All(c => c != null), LogType.Warning);
			base.Awake();
		}
		
		/// <summary>
		/// Gets effect playback duration.
		/// </summary>
		public override float Duration
		{
			get
			{
				if (this.effects == null)
				{
					return 0f;
				}
				
				var result = 0f;
				foreach (Effect effect in this.effects)
				{
					if (effect != null)
					{
						// The duration is the longest child duration, because the children play in
						// parallel.
						result = Mathf.Max(result, effect.Duration);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Play effect.
		/// </summary>
		protected override void PlayEffect()
		{
			if (this.effects != null)
			{
				foreach (Effect effect in this.effects)
				{
					if (effect != null)
					{
						effect.Play();
					}
				}
			}
		}
 
		/// <summary>
		/// Overridens method
		/// </summary>
		public override void Stop()
		{
			if (this.effects != null)
			{
				foreach (Effect effect in this.effects)
				{
					if (effect != null)
					{
						effect.Stop();
					}
				}
			}
		}
	}
}
