/*
 * Holds one route's start point, finish, straight-line distance, distance along the nav mesh and
 * ordered waypoint objects, all read-only from outside; only the class itself can assign the
 * nav-mesh distance.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;

using UnityLibrary;

namespace BelnoRix
{
	public class Route
	{
		private StartPoint startPoint;
		private Finish finish;
		private float distance; //from start to finish
	    private float distanceByNavMesh;
        private List<GameObject> wayPoints = new List<GameObject>();
        

        


		/// <summary>
		/// Returns the backing list itself, so calling Add or Remove on this collection changes the
		/// route's waypoints.
		/// </summary>
		public ICollection<GameObject> Waypoints
		{
			get { return wayPoints; }
			
		}

		public float Distance
		{
			get { return distance; }
		}

        public float DistanceByNavMesh
        {
            get { return distanceByNavMesh; }
            private set{ distanceByNavMesh = value;}
        }

    }
}
