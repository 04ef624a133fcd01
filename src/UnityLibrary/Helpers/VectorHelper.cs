/*
 * Finds the point on a segment nearest to a position by projecting onto the segment and clamping
 * to its ends. For P1 (0,0,0) and P2 (10,0,0), position (4,3,0) gives (4,0,0), (-2,1,0) gives P1,
 * and (12,0,0) gives P2.
 */
using UnityEngine;

namespace UnityLibrary.Helpers
{
    public class VectorHelper
    {
		public static Vector3 GetClosestSegmentPoint(Vector3 position, Vector3 segmentP1, Vector3 segmentP2)
		{
			var segmentEnd = segmentP2 - segmentP1;
			var projectedSegment = Vector3.Project(position - segmentP1, segmentEnd);
			if (Vector3.Dot(projectedSegment, segmentEnd) < 0)
			{
				return segmentP1;
			}
			else if (projectedSegment.sqrMagnitude > segmentEnd.sqrMagnitude)
			{
				return segmentP2;
			}
			else
			{
				return segmentP1 + projectedSegment;
			}
		}
	}
}
