/*
 * Walks a nav mesh agent through waypoints in order at a given speed and acceleration, keeping
 * isMoving true until the last one is reached; a new Walk call cancels the running one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelnoRix
{
	public class JumpsNavMeshMovingAgent : NavMeshMovingAgent
	{
		[SerializeField] protected float wallkAcceleration = 2;

		private Coroutine walkCoroutine;

		public void Walk(IEnumerable<Vector3> waypoints, float speed)
		{
			if (walkCoroutine != null) StopCoroutine(walkCoroutine);
			walkCoroutine = StartCoroutine(DoWalk(waypoints, speed));
		}

		private IEnumerator DoWalk(IEnumerable<Vector3> waypoins, float speed)
		{
			isMoving = true;
			agent.acceleration = wallkAcceleration;

			var waypointList = waypoins.ToList();
			foreach (var waypoint in waypointList)
			{
				// Each waypoint is reached before the next one becomes the destination.
				WalkTo(waypoint, speed);
				// Waiting one frame lets the new destination take effect before remainingDistance
				// is tested.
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
