// The other part of the game's Finish (missing from the sources): the finish line's two ends.
using UnityEngine;

namespace BelnoRix
{
	public partial class Finish
	{
		/// <summary>
		/// As StartPoint2.StartingLine: the line runs from this object along its PositionShift
		/// offset, turned into world space. Without a PositionShift there is no segment.
		/// </summary>
		private bool GetFinishSegment(out Vector3 start, out Vector3 end)
		{
			start = end = transform.position;
			if (positionShift == null)
			{
				return false;
			}
			end = start + transform.TransformDirection(positionShift.Shift);
			return true;
		}
	}
}
