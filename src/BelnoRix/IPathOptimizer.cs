/*
 * Waypoint follower: SetWaypoints loads the path, TryToSetNextWaypoint returns through its out
 * parameter the next destination from a position, and RemainingDistance and InTurn report progress
 * along it.
 */
using UnityEngine;

namespace BelnoRix
{
    public interface IPathOptimizer
    {
        void SetWaypoints(Vector3[] waypoint);

        bool TryToSetNextWaypoint(Vector3 position, out Vector3 destination);

        float RemainingDistance(Vector3 position);

        Vector3 GetNextWaypoint
        {
            get;
        }

        bool InTurn
        {
            get;
        }
    }
}
