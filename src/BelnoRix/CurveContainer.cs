/*
 * ScriptableObject asset holding a serialized list of AnimationCurves, each wrapped in a Curve
 * whose Chart returns it; Curves exposes the list for enumeration.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelnoRix
{
	[System.Serializable]
    public class CurveContainer : ScriptableObject
    {
		[System.Serializable]
		public class Curve
		{
			[SerializeField]
			AnimationCurve curve;
			
			public Curve()
			{
				
			}

			public Curve(AnimationCurve curve)
			{
				this.curve = curve;
			}

			public AnimationCurve Chart {
				get {
					return this.curve;
				}
			}
		}
		
		[SerializeField]
		List<Curve> curves = new List<Curve>();

		public IEnumerable<Curve> Curves {
			get {
				return curves;
			}
		}
	}
}
