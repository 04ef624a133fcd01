/*
 * Start point whose row of stalls is a segment defined by an attached PositionShift, from this
 * object's position to that offset turned into world space. The segment's world vector gives the
 * side direction, and its length together with a spacing sets how many runners fit. The forward
 * direction is the perpendicular to that segment that points toward the nav-mesh path to the first
 * waypoint, and the stall rotation is built from it and cached. Layer, start destination factor,
 * waypoints and finish come from serialized fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;

using UnityLibrary.Extensions;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace BelnoRix
{
	[System.Serializable]
    [RequireComponent(typeof(PositionShift))]
	public class StartPoint2 : StartPointBase
	{
		[SerializeField]
		protected List<GameObject> wayPoints = new List<GameObject>();
		
        [SerializeField]
        protected float distance;
		
        [SerializeField]
		protected GroundRecord.SurfaceType surfaceType = GroundRecord.SurfaceType.Undefined;

        [SerializeField]
        protected Finish particularFinish;

        [Range(0, 1)]
        [SerializeField]
        private float startDestinationFactor = 0.5f;

        [SerializeField]
        private NavigationLayer navLayer;

        protected PositionShift stallsShift;

        /// <summary>
        /// Set only in Awake, so it reads false until Awake has run.
        /// </summary>
        private bool hasDefinedSegment;

        /// <summary>
        /// Identity marks the rotation as not yet computed.
        /// </summary>
        protected Quaternion rot = Quaternion.identity;
		
        protected virtual void Awake()
        {
            // Runs before any waypoint is used, because a null waypoint would break the path
            // search in StallsForwardDirection.
            this.Check("wayPoints", !wayPoints.Contains(null));
            stallsShift = GetComponent<PositionShift>();
            hasDefinedSegment = stallsShift != null;
            
        }

        public bool HasDefinedSegment
        {
            get { return hasDefinedSegment; }
        }

        //Vector3 start position and endPosition - for show horseStage 
        public Vector3 StartingLine(out Vector3 startPoint, out Vector3 endPoint)
        {
            if (stallsShift != null)
            {
                startPoint = transform.position;
                endPoint = startPoint + transform.TransformDirection(stallsShift.Shift);
                return (endPoint - startPoint);
            }
            else
            {
                startPoint = endPoint = transform.position;
                return Vector3.zero;
            }
        }

        public override NavigationLayer NavLayer
        {
            get { return navLayer; }
        }

        public override float StartDestinationFactor
        {
            get { return startDestinationFactor; }
        }

        public override Vector3 StallsSideDirection
        {
            get {
                // Not normalized: its length equals the segment length, which MaxRunnerCount
                // depends on.
                return stallsShift != null && stallsShift.Shift != Vector3.zero ?  transform.TransformDirection(stallsShift.Shift) :
                                                                                   transform.TransformDirection(Vector3.right);
            }
        }

        public override Vector3 StallsForwardDirection
        {
            get
            {
                Vector3 defaultDir = transform.forward;
                var wp = Waypoints.FirstOrDefault();
                if (wp == null || StallsSideDirection == Vector3.zero){
                    return defaultDir;
                }
        		// The path runs from this object to the first waypoint on any area of the nav
        		// mesh.
        		NavMeshPath path = new NavMeshPath();
                Vector3 pos = Vector3.zero;
                if (NavMesh.CalculatePath(transform.position, wp.transform.position, NavMesh.AllAreas, path))
                {
                    if (path.corners.Length >= 2)
                    {
                        // The first corner is the path's start, so the second corner is the first
                        // turn toward the waypoint.
                        pos = path.corners[1];
                    }

                    if (path.corners.Length == 1)
                    {
                        pos = path.corners[0];
                    }

                    if (path.corners.Length == 0)
                    {
                        Debug.LogWarningFormat("{0}.StallsForwardDirection: cannot caclulate path to first waypoint", gameObject.name);
                        return defaultDir;
                    }
                }

                Vector3 dirToWp = pos - transform.position;
                
                // Both quarter turns of the side direction about up are candidates. With side
                // (10,0,0), dir1 is (0,0,-10) and dir2 is (0,0,10); for a waypoint ahead along +z
                // the dot with dir1 is negative, so dir2 wins and (0,0,1) is returned.
                Vector3 dir1 = Quaternion.AngleAxis(90, Vector3.up) * StallsSideDirection;
                Vector3 dir2 = Quaternion.AngleAxis(-90, Vector3.up) * StallsSideDirection;
                Vector3 res = Vector3.Dot(dir1, dirToWp) >= 0 ? dir1 : dir2 ;

                return res.normalized;
            }
        }

        

        public override GroundRecord.SurfaceType SurfaceType
        {
            get { return surfaceType; }
        }



        public override Quaternion StallsRotation
        {
            get { 
                // Computed once and reused, so later moves of the transform or waypoints do not
                // change it; a result that is itself the identity is recomputed on every call.
                if(rot != Quaternion.identity){
                    return rot;
                }
                rot = Quaternion.LookRotation(StallsForwardDirection);   

                return rot;
            }
        }

        

        public override float Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        public override int MaxRunnerCount(float spacing)
        {
            // Zero or negative spacing yields zero runners, which also avoids dividing by zero.
            if (spacing <=0){
                return 0;
            }
            // Counts both ends of the segment: length 10 with spacing 3 gives floor(3.33) = 3,
            // plus 1 is 4 runners at 0, 3, 6 and 9.
            int countF = Mathf.FloorToInt(StallsSideDirection.magnitude / spacing);
            int result = countF + 1 ;

            return result;
        }

        public override ICollection<GameObject> Waypoints
        {
            get { return wayPoints; }
        }

        public override Finish ParticularFinish
        {
            get { return particularFinish; }
        }
    }
}
