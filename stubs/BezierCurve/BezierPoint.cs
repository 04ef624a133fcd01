// Stand-in for the Bezier curve component's control point (global BezierPoint): an anchor with two handles, offsets from the anchor.
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
	/// <summary>
	/// Handles in the point's local space, relative to its position; handle1 shapes the segment before the point, handle2 the one after.
	/// </summary>
	public Vector3 handle1;
	public Vector3 handle2;

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Vector3 globalHandle1
	{
		get { return transform.TransformPoint(handle1); }
	}

	public Vector3 globalHandle2
	{
		get { return transform.TransformPoint(handle2); }
	}
}
