/*
 * Works out where a runner should head at the finish: the point on the finish segment nearest the
 * runner, or this object's own position when no segment is obtained. Awake looks up the child
 * FinishLine and an optional PositionShift, and GetDestination reports through its bool which of
 * the two results it produced.
 */
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public partial class Finish : MonoBehaviour
    {
        public bool HasDefinedSegment { get { return hasDefinedSegment; } }
        
        private FinishLine finishLine;

        private PositionShift positionShift;
        private bool hasDefinedSegment;

        private void Awake()
        {
            finishLine = GetComponentInChildren<FinishLine>();
            this.Check("FinishLine", finishLine != null, LogType.Warning);

            positionShift = GetComponent<PositionShift>();
            // HasDefinedSegment is true only when a PositionShift component sits on this same
            // object.
            hasDefinedSegment = positionShift != null;
        }

        public bool GetDestination(Vector3 runnerPosition, out Vector3 finishDestination)
        {
            bool isSuccess;
            Vector3 segmentStart;
            Vector3 segmentEnd;

            if (GetFinishSegment(out segmentStart, out segmentEnd))
            {
                finishDestination = VectorHelper.GetClosestSegmentPoint(runnerPosition, segmentStart, segmentEnd);
                isSuccess = true;
            }
            else
            {
                // Fallback when no segment is obtained: the destination is this transform's
                // position and false is returned, so callers can tell it is not a segment point.
                finishDestination = transform.position;
                isSuccess = false;
            }

            return isSuccess;
        }
    }
}
