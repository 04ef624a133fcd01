/*
 * Holds the editor setup for placing copies of a prefab along one or more Curve components under a
 * container, and it also runs in edit mode. Each CurveData entry pairs a Curve with a travel
 * direction and a flip flag. Awake only validates this setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	[ExecuteInEditMode]
	public class CurveInstatiator : MonoBehaviour
	{
		[SerializeField] GameObject prefab;
		[SerializeField] GameObject container;
		[SerializeField] List<CurveData> curves = new List<CurveData>();

		[SerializeField] float prefabLenght = 1f;
		[SerializeField] Vector3 prefabRotation = Vector3.zero;
		[SerializeField] Vector3 prefabShift = Vector3.zero;
		[SerializeField] float delta = 0.01f;


		void Awake()
		{
			// Each requirement goes to Check under the field's name: at least one non-null curve
			// entry, a prefab, a container and a positive prefab length.
			this.Check("curves", curves.Any(c => c != null));
			this.Check("prefab", prefab != null);
			this.Check("container", container != null);
			this.Check("prefabLenght", prefabLenght > 0);
		}

		[Serializable]
		public class CurveData
		{
			[SerializeField] Curve curve;
			[SerializeField] CurveDirrection dirrection;
			[SerializeField] bool flipped;


			// -----------------------------
			// Properties
			// -----------------------------

			public Curve Curve
			{
				get { return curve; }
			}

			public CurveDirrection Dirrection
			{
				get { return dirrection; }
			}

			public bool Flipped
			{
				get { return flipped; }
			}

			// -----------------------------
			// Service types
			// -----------------------------

			public enum CurveDirrection
			{
				Forward,
				Backward,
			}
		}
	}
}
