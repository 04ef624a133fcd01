/*
 * Describes a cubic Bézier curve whose four control points come from assigned transforms, and
 * approximates its length by sampling. Awake checks the transforms and calls Init. Init copies
 * their positions into p0 to p3, recomputes the length when needed and clears the start and end ID
 * lists.
 */
using System.Collections.Generic;
using BelnoRix;
using UnityEngine;
using UnityLibrary.Extensions;

[ExecuteInEditMode]
public class Curve : MonoBehaviour
{
	[SerializeField] Transform startPointTransform;
	[SerializeField] Transform extraStratPointTransform;
	[SerializeField] Transform extraEndPointTransform;
	[SerializeField] Transform endPointTransform;
	/// <summary>
	/// Fallback control points, used for any transform left unassigned.
	/// </summary>
	Vector3 p0 = Vector3.zero;
	Vector3 p1 = Vector3.up;
	Vector3 p2 = new Vector3(1f, 1f, 0f);
	Vector3 p3 = Vector3.right;
	float length;
	/// <summary>
	/// Scratch value holding 1 - t, written by each EvaluatePoint call.
	/// </summary>
	float t1;
	const int LengthAccuracy = 50;

	List<int> startIDs = new List<int>();
	List<int> endIDs = new List<int>();

	public float Length
	{
		get { return length; }
	}

	public List<int> StartIDs
	{
		get { return startIDs; }
		// Assigning null stores an empty list instead.
		set { startIDs = value ?? new List<int>(); }
	}

	public List<int> EndIDs
	{
		get { return endIDs; }
		set { endIDs = value ?? new List<int>(); }
	}

	public Vector3 StartPoint()
	{
		return p0;
	}

	public Vector3 EndPoint()
	{
		return p3;
	}

	public void Init()
	{
		InitPoints();
		startIDs.Clear();
		endIDs.Clear();
	}

	// -----------------------------
	// Mono
	// -----------------------------

	void Awake()
	{
		this.Check("startPointTransform", startPointTransform);
		this.Check("extraStratPointTransform", extraStratPointTransform);
		this.Check("extraEndPointTransform", extraEndPointTransform);
		this.Check("endPointTransform", endPointTransform);
		Init();
	}

	// -----------------------------
	// Utils
	// -----------------------------

	void InitPoints()
	{
		bool newPoints = false;
		if (startPointTransform != null && p0 != startPointTransform.position)
		{
			p0 = startPointTransform.position;
			newPoints = true;
		}

		if (extraStratPointTransform != null)
		{
			p1 = extraStratPointTransform.position;
			newPoints = true;
		}

		if (extraEndPointTransform != null)
		{
			p2 = extraEndPointTransform.position;
			newPoints = true;
		}

		if (endPointTransform != null)
		{
			p3 = endPointTransform.position;
			newPoints = true;
		}

		// Only the start point is compared with its old position. Any other assigned transform
		// always forces a recompute, as does a length that is not yet positive.
		if (newPoints || length <= 0f)
		{
			length = 0;
			for (int i = 1; i < LengthAccuracy; i++)
			{
				// The curve is sampled at LengthAccuracy evenly spaced t values and the chord
				// lengths are summed. With 50 samples there are 49 chords, the first running from
				// t = 0 to t = 1/49.
				var t1 = (i - 1f) / (LengthAccuracy - 1f);
				var t2 = i / (LengthAccuracy - 1f);
				length += Vector3.Distance(EvaluatePoint(t1), EvaluatePoint(t2));
			}
		}
	}

	/// <summary>
	/// Cubic Bézier in Bernstein form: t = 0 yields p0 and t = 1 yields p3, while p1 and p2 pull
	/// the curve between them.
	/// </summary>
	public Vector3 EvaluatePoint(float t)
	{
		t1 = 1f - t;
		return t1 * t1 * t1 * p0 +
		       3f * t * t1 * t1 * p1 +
		       3f * t * t * t1 * p2 +
		       t * t * t * p3;
	}
}
