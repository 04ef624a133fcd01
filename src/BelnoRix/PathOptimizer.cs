/*
 * Tracks progress along a fixed list of waypoints. SetWaypoints precomputes, for each waypoint,
 * the path length from it to the end. TryToSetNextWaypoint moves the current index forward past
 * waypoints within 50 units of the given position. RemainingDistance adds the straight line to the
 * current waypoint to that precomputed length.
 */
using System;
using UnityEngine;

namespace BelnoRix
{
    public class PathOptimizer : IPathOptimizer
    {
        private const int maxWaypointCount = 300;
        private const float MinDistToWaypoint = 50f; // 2500 = 50^2 sqrDist

        /// <summary>
        /// The caller's array, stored without copying.
        /// </summary>
        protected Vector3[] waypoints;
        private int waypointCount;
        /// <summary>
        /// Suffix path lengths; only the first waypointCount entries are meaningful, and the array
        /// is reused between routes unless it is too short.
        /// </summary>
        protected float[] remainingDistances = new float[maxWaypointCount];
        protected IRunnerMovingAgent agent;

        /// <summary>
        /// -1 with no route; otherwise from 0 to waypointCount - 1.
        /// </summary>
        private int currentWaypointIndex = -1;

        public Vector3[] Waypoints
        {
            get
            {
                return waypoints;
            }
        }

        public virtual bool InTurn
        {
            get
            {
                return false;
            }
        }

        public int CurrentWaypointIndex
        {
            get
            {
                return currentWaypointIndex;
            }
        }

        public Vector3 GetNextWaypoint
        {
            get
            {
                if (waypointCount == 0)
                {
                    return Vector3.zero;
                }
                if (currentWaypointIndex + 1 < waypoints.Length)
                {
                    return waypoints[currentWaypointIndex + 1];
                }
                return waypoints[waypoints.Length - 1];
            }
        }

        public void SetWaypoints(Vector3[] waypoints)
        {
            this.waypoints = waypoints;
            if (waypoints == null || waypoints.Length == 0)
            {
                waypointCount = 0;
                // Dropped here; the next non-empty route allocates a fresh array.
                remainingDistances = null;
                currentWaypointIndex = -1;
            }
            else
            {
                waypointCount = waypoints.Length;
                if (remainingDistances == null || remainingDistances.Length < waypointCount)
                {
                    remainingDistances = new float[Math.Max(maxWaypointCount, waypointCount)];
                }

                if (waypointCount > 0)
                {
                    currentWaypointIndex = 0;
                    remainingDistances[waypointCount - 1] = 0f;
                    // Example for points at 0, 30 and 100 along a line: the entries become 100, 70
                    // and 0.
                    for (int i = waypointCount - 2; i >= 0; i--)
                    {
                        remainingDistances[i] = remainingDistances[i + 1] + Vector3.Distance(waypoints[i], waypoints[i + 1]);
                    }
                }
            }
        }

        public bool TryToSetNextWaypoint(Vector3 position, out Vector3 destination)
        {
            if (waypointCount > 0)
            {
                var hasChanged = false;
                // Increment position until horse will be ensure that is not located near current waypoint
                // It makes sure that horse can exceed an obstacle or be stuck forever
                var sqrDist = (waypoints[currentWaypointIndex] - position).sqrMagnitude;
                var maxDistance = MinDistToWaypoint * MinDistToWaypoint;

                // Stops at the last waypoint even if it is close, so the index stays in range.
                // Example: with waypoints 20, 40 and 120 units away, one call moves from the first
                // to the third.
                while ((sqrDist < maxDistance) && (currentWaypointIndex < waypointCount - 1))
                {
                    ++currentWaypointIndex;
                    hasChanged = true;
                    sqrDist = (waypoints[currentWaypointIndex] - position).sqrMagnitude;
                }

                // Reports a change only when the index moved, so the caller sets a new destination
                // only then.
                if (hasChanged)
                {
                    destination = waypoints[currentWaypointIndex];
                    return true;
                }
            }

            destination = Vector3.zero;
            return false;
        }

        public float RemainingDistance(Vector3 position)
        {
            // Example: standing 10 units from waypoint 1 of the route above gives 10 + 70 = 80.
            return waypointCount > 0 ? Vector3.Distance(waypoints[currentWaypointIndex], position) + remainingDistances[currentWaypointIndex] : float.NaN;
        }
    }
}
