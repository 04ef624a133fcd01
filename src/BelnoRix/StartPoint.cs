/*
 * Start point whose every value comes straight from serialized fields. Its row of stalls runs
 * along its local right axis and faces its local forward, it reports no specific navigation layer,
 * and its start destination factor is zero. The runner limit is a fixed number set in the
 * inspector.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

using UnityLibrary.Extensions;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace BelnoRix
{
	[System.Serializable]
	public class StartPoint : StartPointBase
	{
		[SerializeField]
		private List<GameObject> wayPoints = new List<GameObject>();
		
        [SerializeField]
        private float distance;
		
        [SerializeField]
		private GroundRecord.SurfaceType surfaceType = GroundRecord.SurfaceType.Undefined;
        
        [SerializeField]
        private int maxRunnerCount;

        [SerializeField]
        private Finish particularFinish;

        public override Vector3 StallsSideDirection
        {
            // TransformDirection keeps the unit length of local right, so this side direction
            // always has length 1 and carries no row length.
            get { return transform.TransformDirection(Vector3.right); }
        }

        public override Quaternion StallsRotation
        {
            get { return transform.rotation; }
        }

        

        public override float Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        public override GroundRecord.SurfaceType SurfaceType
        {
            get { return surfaceType; }
        }

        /// <summary>
        /// The spacing is ignored; the configured count is returned as is, even when it is zero.
        /// </summary>
        public override int MaxRunnerCount(float spacing)
        {
            return maxRunnerCount;
        }

        public override Vector3 StallsForwardDirection
        {
            get { return transform.forward; }
        }

        public override ICollection<GameObject> Waypoints
        {
            get { return wayPoints; }
        }

        public override Finish ParticularFinish
        {
            get { return particularFinish; }
        }

        public override NavigationLayer NavLayer
        {
            get { return NavigationLayer.Unspecified; }
        }

        public override float StartDestinationFactor
        {
            get { return 0; }
        }
    }
}
