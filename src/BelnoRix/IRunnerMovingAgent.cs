/*
 * Movement agent contract for a runner. Init takes an IPathOptimizer and a self-rotation flag, and
 * IsInitialized reports it; a path comes from SetPath or SetWholePath, speed from SetSpeed, and
 * Go, MoveToNearest, Stop and StopImmediately drive motion, while the getters report distances,
 * velocity and movement.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix
{
    public interface IRunnerMovingAgent
    {
        float RemainingDistance { get; }
        bool IsInitialized { get; }
        float CurrentRemainingDistance { get; }
        float StoppingDistance { get; }

        void Init(IPathOptimizer optimizer, bool useSelfRotation);

        void SetPath(IEnumerable<Vector3> waypoints);
        void SetWholePath(Vector3[] wholePath);

        void SetSpeed(float speed);
        float Speed { get; }
        void Go();
        Vector3 Velocity { get; set; }
        Vector3 DesiredVelocity { get; }
        bool IsMoving { get; }

        void MoveToNearest(Vector3 destination);
        void Stop();
        void StopImmediately();

        int AreaMask { get; set; }

        bool UpdateRotation { set; }
    }
}
