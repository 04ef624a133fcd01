/*
 * Drives a runner along a precomputed route with a Unity NavMeshAgent and shapes how it starts
 * moving. Awake disables the agent and shrinks its radius. Init enables it and stores the path
 * optimizer. SetPath or SetWholePath hand the route to the optimizer and set the first
 * destination, and Go stamps the start time. From then on each Update widens the radius back,
 * tunes acceleration from the current speed, lets the optimizer advance the destination every 0.15
 * s, and swaps navigation areas while the agent crosses an off-mesh link. Init must come before
 * the path calls, since they use the optimizer it supplies.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using UnityEngine.AI;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class NavMeshMovingAgent : OptimizedMonoBehaviour, IRunnerMovingAgent
    {
        /// <summary>
        /// Radius used from Awake until Go; Update then widens it back to the radius the agent had
        /// in the scene.
        /// </summary>
        [SerializeField]
        protected float startAgentRadius = 0.3f;
        [SerializeField]
        private float agentRadiusUpdateDuration = 3f;
        [SerializeField]
        private float accelerationUpdateDuration = 2f;
        [SerializeField]
        protected float startAcceleration = 10f;
        [SerializeField]
        protected float endAcceleration = 3f;
        /// <summary>
        /// Upper bound of the random extra acceleration picked in Go, which fades out over
        /// accelerationUpdateDuration.
        /// </summary>
        [SerializeField]
        protected float accelerationDelta = 2f;
        /// <summary>
        /// Speed at which acceleration reaches endAcceleration; Update divides the current speed by
        /// it.
        /// </summary>
        [SerializeField]
        protected float maxSpeed = 17f;

        protected NavMeshAgent agent;

        /// <summary>
        /// Lazily fetches the NavMeshAgent; most other members read the field directly and depend
        /// on Awake having filled it.
        /// </summary>
        protected NavMeshAgent Agent
        {
            get
            {
                if (agent == null)
                {
                    agent = GetComponent<NavMeshAgent>();
                }
                return agent;
            }
        }

        public Vector3 DesiredVelocity
        {
            get
            {
                return agent.desiredVelocity;
            }
        }

        public float Speed
        {
            get
            {
                return agent.speed;
            }
        }

        public int AreaMask
        {
            get
            {
                if (agent != null)
                {
                    return agent.areaMask;
                }
                agent = GetComponent<NavMeshAgent>();
                return agent.areaMask;
            }
            set
            {
                agent.areaMask = value;
            }
        }

        public bool UpdateRotation
        {
            set
            {
                agent.updateRotation = value;
            }
        }

        private IPathOptimizer pathOptimizer;
        private bool init;

        /// <summary>
        /// Radius configured on the agent in the scene, saved in Awake as the target of the radius
        /// widening.
        /// </summary>
        protected float agentRadius;
        private float remainingDistance;

        /// <summary>
        /// Signed extra acceleration chosen in Go, between minus and plus accelerationDelta.
        /// </summary>
        private float startAccelerationDelta;

        /// <summary>
        /// Distance the runner must move away from the last off-mesh link position before the link
        /// areas are restored.
        /// </summary>
        private const float DistanceToPassHole = 170f;

        /// <summary>
        /// Set once a route is handed to the optimizer; from then on both distance reporting and
        /// waypoint advancing go through the optimizer.
        /// </summary>
        private bool optimizingPath;
        /// <summary>
        /// Level time when Go ran; zero means Go has not run, which gates every start-dependent
        /// step in Update.
        /// </summary>
        private float runnerStartTime;

        protected virtual void Awake()
        {
            // Keeps the divisor used in Update above zero.
            agentRadiusUpdateDuration = Math.Max(0.1f, agentRadiusUpdateDuration);
            // Makes the first optimization check pass at once when a route becomes active.
            lastPathOptimizationCheckTime = -pathOptimizationCheckInterval;
            agent = GetComponent<NavMeshAgent>();

            if (this.Check("NavMeshAgent component", this.agent != null, LogType.Warning))
            {
                // Stays disabled until Init enables it.
                agent.enabled = false;
                agentRadius = agent.radius;
                agent.radius = startAgentRadius;
                agent.autoBraking = true;
            }
        }

        private bool isFreezed = false;
        
        private void Update()
        { 
            // Meaningless before Go, but every use below also checks runnerStartTime.
            float timeSinceGo = Time.timeSinceLevelLoad - runnerStartTime;
            remainingDistance = CurrentRemainingDistance;

            if (runnerStartTime > 0f && IsInitialized && 
                timeSinceGo >= 0f && timeSinceGo <= agentRadiusUpdateDuration)
            {
                // Example with the default start radius 0.3 and a scene radius of 0.6, one and a
                // half seconds into the three second window: the fraction is 0.5 and the radius is
                // 0.45.
                agent.radius = Mathf.Lerp(startAgentRadius, agentRadius, timeSinceGo / agentRadiusUpdateDuration);
            }

            // MoveToNearest sets this flag so its low acceleration is not overwritten here.
            if (!isFreezed)
            {
                // Faster runners accelerate less: with defaults 10 and 3 and a max speed of 17, a
                // runner at 8.5 gets 6.5; Mathf.Lerp clamps the fraction, so speeds above 17 stay
                // at 3.
                agent.acceleration = Mathf.Lerp(startAcceleration, endAcceleration, Velocity.magnitude / maxSpeed);
                if (runnerStartTime > 0f && IsInitialized &&
                    timeSinceGo >= 0f && timeSinceGo <= accelerationUpdateDuration)
                {
                    // Adds the random start delta, fading linearly to zero: a delta of 1.5 one
                    // second into the two second window adds 0.75.
                    agent.acceleration += Mathf.Lerp(startAccelerationDelta, 0f, Mathf.Min(timeSinceGo / accelerationUpdateDuration, 1f));
                }
            }

            // TryToSetNextWaypoint is a heavy method, so launch it not often
            if (runnerStartTime > 0f && optimizingPath && Time.timeSinceLevelLoad - lastPathOptimizationCheckTime > pathOptimizationCheckInterval)
            {
                lastPathOptimizationCheckTime = Time.timeSinceLevelLoad;
                Vector3 nextDestination;
                if (pathOptimizer.TryToSetNextWaypoint(transform.position, out nextDestination))
                {
                    // Only a changed waypoint leads to a new destination, so no path is requested
                    // on frames where the waypoint stays the same.
                    SetDestination(nextDestination);
                }
            }


            // EnableHole(true) runs on each frame on the link, so holePosition tracks the latest
            // point on it; the areas are restored only after moving DistanceToPassHole away from
            // there.
            if (agent.isOnOffMeshLink)
            {
                EnableHole(true);
            }
            else if (waitingForLayerResolve && (holePosition - transform.position).sqrMagnitude > DistanceToPassHole * DistanceToPassHole)
            {
                EnableHole(false);
            }
        }

        private Vector3 holePosition;
        private bool waitingForLayerResolve = false;

        private float lastPathOptimizationCheckTime;
        private float pathOptimizationCheckInterval = 0.15f;

        /// <summary>
        /// True once Init or a path call has run, no path request is pending and the current path
        /// is not stale.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this.init && !agent.pathPending && !agent.isPathStale;
            }
        }

        public float RemainingDistance
        {
            get
            {
                return this.remainingDistance;
            }
        }

        /// <summary>
        /// Distance left to the end of the route, recomputed on demand; Update caches it into
        /// RemainingDistance once per frame.
        /// </summary>
        public float CurrentRemainingDistance
        {
            get
            {
                if (optimizingPath)
                {
                    // Straight-line distance to the current waypoint plus the precomputed length
                    // of the rest of the route.
                    return pathOptimizer.RemainingDistance(transform.position);
                }

                if (!agent.pathPending && !agent.isPathStale && agent.hasPath)
                {
                    // matters only when agent is outside NavMesh
                    if (!float.IsInfinity(agent.remainingDistance))
                    {
                        return agent.remainingDistance;
                    }

                    // Sums corner-to-corner lengths starting from the current position: a first
                    // corner 3 units away and a next one 4 further give 7.
                    float dist = Vector3.Distance(agent.path.corners[0], transform.position);
                    for (int i = 1; i < agent.path.corners.Length; i++)
                    {
                        dist += Vector3.Distance(agent.path.corners[i], agent.path.corners[i - 1]);
                    }
                    return dist;
                }

                // NaN while no usable path exists; any comparison against it is false.
                return float.NaN;
            }
        }

        public float StoppingDistance
        {
            get
            {
                return agent.stoppingDistance;
            }
        }

        public Vector3 Velocity
        {
            get
            {
                return agent.velocity;
            }
            set
            {
                agent.velocity = value;
            }
        }

        public bool IsMoving
        {
            get
            {
                return this.isMoving;
            }
        }

        protected bool isMoving;

        /// <summary>
        /// Must run after Awake, which sets the agent field, and before any path call, which uses
        /// the optimizer given here.
        /// </summary>
        public void Init(IPathOptimizer optimizer, bool useSelfRotation)
        {
            agent.updateRotation = !useSelfRotation;

            init = true;
            pathOptimizer = optimizer;

            Agent.radius = startAgentRadius;
            Agent.enabled = true;
        }

        /// <summary>
        /// Routes through each waypoint on the NavMesh first, then stores the joined corners; an
        /// empty result leaves the previous route in place.
        /// </summary>
        public void SetPath(IEnumerable<Vector3> waypoints)
        {
            var wholePath = CalculatePath(transform.position, waypoints);
            if (wholePath.Any())
            {
                pathOptimizer.SetWaypoints(wholePath.ToArray());
                SetDestination(wholePath.First());
                OptimizePath();
                init = true;
            }
        }

        /// <summary>
        /// Takes the route as given, with no NavMesh routing; the array must hold at least one
        /// point.
        /// </summary>
        public void SetWholePath(Vector3[] wholePath)
        {
            SetDestination(wholePath[0]);
            pathOptimizer.SetWaypoints(wholePath);
            OptimizePath();

            init = true;
        }

        /// <summary>
        /// Joins per-leg NavMesh paths into one corner list. Each leg starts at the previous leg's
        /// end, so the last stored corner is dropped before the next leg is added, which avoids a
        /// duplicate. Example: legs P to A with corners P, c, A and A to B with A, d, B give P, c,
        /// A, d, B, and dropping the start leaves c, A, d, B.
        /// </summary>
        private List<Vector3> CalculatePath(Vector3 currentPosition, IEnumerable<Vector3> waypoints)
        {
            var wholePath = new List<Vector3>();
            var previousWaypoint = currentPosition;

            foreach (var waypoint in waypoints)
            {
                var path = new NavMeshPath();
                if (NavMesh.CalculatePath(previousWaypoint, waypoint, NavMesh.AllAreas, path))
                {
                    if (wholePath.Any())
                    {
                        wholePath.RemoveAt(wholePath.Count - 1);
                    }
                    wholePath.AddRange(path.corners);
                    previousWaypoint = waypoint;
                }
                else
                {
                    // A failed leg is skipped and previousWaypoint stays, so the next waypoint is
                    // routed from the last reachable one.
                    Debug.LogWarningFormat("Could not calculate navigation path for runner {0} (from {1} to {2})", gameObject.name, previousWaypoint, waypoint);
                }
            }

            // Removes the current position, which the first leg starts with; a single corner is
            // kept, so the route is never emptied here.
            if (wholePath.Count > 1)
            {
                wholePath.RemoveAt(0);
            }

            return wholePath;
        }

        public void Go()
        {
            // Starts the clock used by the radius and acceleration ramps in Update.
            runnerStartTime = Time.timeSinceLevelLoad;
            startAccelerationDelta = UnityEngine.Random.Range(0, this.accelerationDelta);
            // Random.Range with ints excludes the upper bound, so this picks 0 or 1 for the sign.
            startAccelerationDelta *= UnityEngine.Random.Range(0, 2) == 0 ? 1f : -1f;
            agent.acceleration = startAcceleration;
            agent.isStopped = false;

            // With autoBraking off, the agent keeps its speed when nearing each intermediate
            // destination set by the optimizer.
            agent.autoBraking = false;
        }

        /// <summary>
        /// Sends the agent to the NavMesh point nearest to a spot 50 units ahead of it, searched
        /// within 100 units, and freezes acceleration tuning at a crawl value of 0.1. Does nothing
        /// before initialization or while the agent is disabled.
        /// </summary>
        public void MoveToNearest(Vector3 destination)
        {
            var hit = new NavMeshHit();

            if (IsInitialized && agent.enabled)
            {
                var ok = NavMesh.SamplePosition(this.transform.TransformPoint(Vector3.forward * 50f), out hit, 100f, NavMesh.AllAreas);
                if (ok)
                {
                    isFreezed = true;
                    Debug.Log(this.name + " sets destination (position: " + transform.position + ", destination: " + hit.position + ")");
                    agent.acceleration = 0.1f;
                    this.agent.SetDestination(hit.position);
                }
            }
        }

        public void Stop()
        {
            if (agent.enabled)
            {
                // Halts movement but keeps the path.
                agent.isStopped = true;
            }
        }

        /// <summary>
        /// Clears the path and disables the agent; it moves again only after Init re-enables it.
        /// </summary>
        public void StopImmediately()
        {
            if (agent.enabled)
            {
                agent.ResetPath();
                agent.isStopped = true;
                agent.enabled = false;
            }
        }

        public void SetSpeed(float speed)
        {
            // Speed changes are dropped until IsInitialized is true.
            if (!IsInitialized)
            {
                return;
            }

            agent.speed = speed;
        }

        private void OptimizePath()
        {
            optimizingPath = true;
        }

        protected void SetDestination(Vector3 destination)
        {
            agent.SetDestination(destination);
        }

        /// <summary>
        /// When enabled, allows the cut-off area and removes the link area, then re-submits the
        /// current path so the changed mask applies to it; when disabled, restores the link area
        /// and removes the cut-off area.
        /// </summary>
        private void EnableHole(bool enable)
        {
            if (enable)
            {
                agent.areaMask |= NavigationLayerManager.GetAreaMask(NavigationLayer.OffMeshCutOff);
                agent.areaMask &= ~NavigationLayerManager.GetAreaMask(NavigationLayer.OffMeshLink);
                agent.path = agent.path;
                waitingForLayerResolve = true;
                holePosition = this.transform.position;
            }
            else
            {
                waitingForLayerResolve = false;
                agent.areaMask |= NavigationLayerManager.GetAreaMask(NavigationLayer.OffMeshLink);
                agent.areaMask &= ~NavigationLayerManager.GetAreaMask(NavigationLayer.OffMeshCutOff);
            }
        }
    }
}
