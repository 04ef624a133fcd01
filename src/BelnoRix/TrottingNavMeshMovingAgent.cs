using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
	public class TrottingNavMeshMovingAgent : NavMeshMovingAgent
	{
		private Coroutine walkCoroutine;
		
		[SerializeField]
		protected float wallkAcceleration = 2;

		public void Walk(IEnumerable<Vector3> waypoints, float speed)
		{			
			// Stopping the previous walk first keeps two walks from setting destinations on the
			// same agent.
			if(walkCoroutine != null)
			{
				StopCoroutine(walkCoroutine);
			}
			
			walkCoroutine = StartCoroutine(DoWalk(waypoints, speed));
		}
	
		/// <summary>
		/// Walks to each waypoint in turn, reaching it before the next one becomes the destination;
		/// isMoving turns false when the agent arrives at the last.
		/// </summary>
		private IEnumerator DoWalk(IEnumerable<Vector3> waypoins, float speed)
		{
			isMoving = true;
			agent.acceleration = wallkAcceleration;

			var waypointList = waypoins.ToList();
			foreach(var waypoint in waypointList)
			{				
				WalkTo(waypoint, speed);				
				yield return null;
				while (agent.pathPending || agent.remainingDistance > agent.stoppingDistance)
					yield return null;
			}

			isMoving = false;
		}

		private void WalkTo(Vector3 position, float speed)
		{
			SetDestination(position);
			agent.speed = speed;
			agent.isStopped = false;
		}
	}
}
