// Stand-in for the Bezier curve component (global BezierCurve): a chain of cubic Bézier segments through its BezierPoints.
using System.Collections.Generic;
using UnityEngine;

public class BezierCurve : MonoBehaviour
{
	/// <summary>
	/// The control points in order; when empty, the BezierPoint components under this object are taken.
	/// </summary>
	public List<BezierPoint> points = new List<BezierPoint>();

	/// <summary>
	/// Adds a segment from the last point back to the first.
	/// </summary>
	public bool close;

	/// <summary>
	/// Samples per segment used to measure lengths.
	/// </summary>
	public int resolution = 30;

	private Vector3[] measured = new Vector3[0];
	private float[] lengths = new float[0];
	private float total;
	private int measuredResolution;

	/// <summary>
	/// Arc length of the whole curve, measured by sampling.
	/// </summary>
	public float length
	{
		get
		{
			Measure();
			return total;
		}
	}

	/// <summary>
	/// The point at t (0..1) along the curve, with t spread over the segments by their lengths.
	/// </summary>
	public Vector3 GetPointAt(float t)
	{
		if (float.IsNaN(t))
		{
			return new Vector3(float.NaN, float.NaN, float.NaN);
		}
		var c = Measure();
		if (c.Length == 0)
		{
			var p = Points;
			return p.Count > 0 ? p[0].position : transform.position;
		}
		if (t <= 0f || total <= 0f)
		{
			return c[0];
		}
		if (t >= 1f)
		{
			return c[c.Length - 1];
		}
		var distance = t * total;
		var segment = 0;
		while (segment < lengths.Length - 1 && distance > lengths[segment])
		{
			distance -= lengths[segment];
			segment++;
		}
		return Evaluate(c, segment, lengths[segment] > 0f ? Mathf.Clamp01(distance / lengths[segment]) : 0f);
	}

	private List<BezierPoint> Points
	{
		get
		{
			if (points.Count == 0)
			{
				points.AddRange(GetComponentsInChildren<BezierPoint>());
			}
			return points;
		}
	}

	/// <summary>
	/// The four control positions of each segment; lengths are measured again only when one of them moved.
	/// </summary>
	private Vector3[] Measure()
	{
		var p = Points;
		var segments = p.Count < 2 ? 0 : (close ? p.Count : p.Count - 1);
		var c = new Vector3[segments * 4];
		for (var i = 0; i < segments; i++)
		{
			var a = p[i];
			var b = p[(i + 1) % p.Count];
			c[i * 4] = a.position;
			c[i * 4 + 1] = a.globalHandle2;
			c[i * 4 + 2] = b.globalHandle1;
			c[i * 4 + 3] = b.position;
		}
		if (!Same(c, measured) || measuredResolution != resolution)
		{
			measured = c;
			measuredResolution = resolution;
			lengths = new float[segments];
			total = 0f;
			var steps = Mathf.Max(1, resolution);
			for (var i = 0; i < segments; i++)
			{
				var previous = c[i * 4];
				for (var s = 1; s <= steps; s++)
				{
					var next = Evaluate(c, i, (float)s / steps);
					lengths[i] += Vector3.Distance(previous, next);
					previous = next;
				}
				total += lengths[i];
			}
		}
		return measured;
	}

	private static bool Same(Vector3[] a, Vector3[] b)
	{
		if (a.Length != b.Length)
		{
			return false;
		}
		for (var i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Cubic Bézier of one segment: anchor, its outgoing handle, the next point's incoming handle, the next anchor.
	/// </summary>
	private static Vector3 Evaluate(Vector3[] c, int segment, float t)
	{
		var u = 1f - t;
		var k = segment * 4;
		return c[k] * (u * u * u) + c[k + 1] * (3f * u * u * t) + c[k + 2] * (3f * u * t * t) + c[k + 3] * (t * t * t);
	}
}
