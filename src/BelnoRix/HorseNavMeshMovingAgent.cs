/*
 * Walks a NavMesh agent through a list of waypoints in turn from a coroutine. A new Walk call
 * stops the previous walk, and isMoving is true while the list is being followed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class HorseNavMeshMovingAgent : NavMeshMovingAgent
	{
		Coroutine walkCoroutine;

		[SerializeField]
		protected float wallkAcceleration = 2f;

		public void Walk (IEnumerable<Vector3> waypoints, float speed)
		{
                if (walkCoroutine != null)
    				StopCoroutine(walkCoroutine);

                walkCoroutine = StartCoroutine(DoWalk(waypoints, speed));
		}


		IEnumerator DoWalk (IEnumerable<Vector3> waypoins, float speed)
		{
            isMoving = true;
            agent.acceleration = wallkAcceleration;
            var waypointList = waypoins.ToList();
            var lp = waypointList.ElementAtOrDefault(waypointList.Count() - 1);
			foreach (var waypoint in waypointList) {
				WalkTo (waypoint, speed);
				// Waiting a frame after setting the destination gives the agent time to take the
				// new path before remainingDistance is checked.
				yield return null;
				while (!IsInitialized || agent.remainingDistance > agent.stoppingDistance) {			        
			        // Mathf.Lerp clamps 2 / distance to 0..1. At 20 units from the last point this
			        // gives 0.1, close to agentRadius; within 2 units the radius reaches
			        // startAgentRadius.
			        agent.radius = Mathf.Lerp(agentRadius, startAgentRadius, (2 / Vector3.Distance(lp, agent.transform.position)));
					yield return null;
				}
                
			}
            isMoving = false;
        }

		void WalkTo (Vector3 position, float speed)
		{
            SetDestination(position);
            agent.speed = speed;
		    agent.isStopped = false;
		}
	}
}
