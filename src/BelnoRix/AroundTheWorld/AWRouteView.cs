// The game's own Around the World route view (missing from the sources): the line of the player's past stages on the globe.
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.AroundTheWorld
{
	/// <summary>
	/// Draws the route through the given points with a LineRenderer, each leg bent along the
	/// globe's surface around the center.
	/// </summary>
	public class AWRouteView : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer lineRenderer;

		/// <summary>
		/// The globe's center; this object when unset.
		/// </summary>
		[SerializeField]
		private Transform center;

		[SerializeField]
		private int segmentsPerLeg = 16;

		private void Awake()
		{
			if (!this.Check("lineRenderer", lineRenderer != null, LogType.Warning))
			{
				lineRenderer = GetComponent<LineRenderer>();
			}
		}

		public void Show(List<Vector3> points)
		{
			gameObject.SetActive(true);
			if (lineRenderer == null || points == null)
			{
				return;
			}

			var centerPosition = (center != null ? center : transform).position;
			var segments = Mathf.Max(1, segmentsPerLeg);
			var line = new List<Vector3>();
			for (var i = 0; i < points.Count; i++)
			{
				if (i == 0)
				{
					line.Add(points[0]);
					continue;
				}
				var from = points[i - 1] - centerPosition;
				var to = points[i] - centerPosition;
				for (var s = 1; s <= segments; s++)
				{
					var t = (float)s / segments;
					line.Add(centerPosition + Vector3.Lerp(from, to, t).normalized * Mathf.Lerp(from.magnitude, to.magnitude, t));
				}
			}

			lineRenderer.positionCount = line.Count;
			for (var i = 0; i < line.Count; i++)
			{
				lineRenderer.SetPosition(i, line[i]);
			}
			lineRenderer.enabled = true;
		}

		public void Hide()
		{
			if (lineRenderer != null)
			{
				lineRenderer.positionCount = 0;
				lineRenderer.enabled = false;
			}
			gameObject.SetActive(false);
		}
	}
}
