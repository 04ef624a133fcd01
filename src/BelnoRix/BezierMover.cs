/*
 * Moves a Transform along waypoints sampled from a BezierCurve. Initialize fills the list and
 * calls Reset, which puts the object on the first point facing the second. Each
 * MoveFurther_ByWapoints call then steps a fixed distance toward the next target and eases
 * rotation toward the actual motion. Arrived is raised once the targets run out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix
{
	public class BezierMover
	{
		public event Action Arrived;
		
		Transform movingObject;
		Vector3 targetWaypoint;
		float t_targetwp;		
		List<Vector3> waypoints = new List<Vector3>();
		int targetWaypointIndex = -1;
		float dt = 0.001f;
		float rotationFactor = 3f;
		Vector3 prevPos = Vector3.zero;
		
		public void Initialize (Transform movingObject, BezierCurve curve, float t_start, float t_end, bool ascendingDirection, int lapCount = 0)
		{
			this.movingObject = movingObject;
			// Resetting dt to its absolute value first keeps repeated calls from flipping a sign
			// left negative by an earlier call.
			dt = Mathf.Abs(dt);
			if (!ascendingDirection) {
				dt = - Mathf.Abs(dt);
			}
			
			curve.GenerateWaypoints(t_start, t_end, dt, lapCount, ref waypoints);
			Reset();
		    if (waypoints.Count < 2) {
                    Debug.LogWarningFormat("Could not generate waypoints from t = {0} to t = {1} (dt = {2})", t_start, t_end, dt);
		    }
		}

		public void Reset ()
		{
			if (waypoints.Count >= 2) {
				movingObject.position = waypoints[0];
				movingObject.rotation = Quaternion.LookRotation( waypoints[1] - waypoints[0] );
				targetWaypointIndex = 1;
				targetWaypoint = waypoints[ targetWaypointIndex ];
			} else {
				targetWaypointIndex = -1;
				targetWaypoint = new Vector3(float.NaN, float.NaN, float.NaN);
			}
		}
		
		public void MoveFurther_ByWapoints (float distance)
		{
			prevPos = movingObject.position;
						
			var sqrDistance = distance * distance;
			// Targets nearer than distance are skipped. For distance 2, a target 1 unit away is
			// passed over and one 3 units away is kept.
			while (sqrDistance > Vector3.SqrMagnitude(targetWaypoint - movingObject.position)) {
				targetWaypointIndex++;
				if (targetWaypointIndex >= waypoints.Count) {
					OnArrived();
					break;
				}
				targetWaypoint = waypoints[ targetWaypointIndex ];
			}
			
			movingObject.Translate((targetWaypoint - movingObject.position).normalized * distance, Space.World);
			
			if (movingObject.position != prevPos) {
				movingObject.rotation = Quaternion.Lerp(
					movingObject.rotation, 
					Quaternion.LookRotation( movingObject.position - prevPos ), 
					Time.deltaTime * rotationFactor
				);
			}
		}

		void OnArrived ()
		{
			if (Arrived != null) {
				Arrived();
			}
		}
	}
}
