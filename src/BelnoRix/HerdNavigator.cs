/*
 * Moves a group of runners along the navmesh and sets their speeds so that each one follows its
 * own speed curve and still reaches the finish at its FinishTime. Init gives each runner a curve
 * drawn at random from speedCurves and a NavRunnerAtributes entry; StartRace then records the
 * start time. Update runs at a random interval and can add a corrective speed based on each
 * runner's projected gap. Once the leader is within homestretchDistance, Update also re-paths
 * every runner toward the finish. Speeds are set only after Init and a StartRace whose start time
 * is above zero.
 */
namespace BelnoRix
{
    using UnityEngine;
    using UnityEngine.AI;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;
    using System.Linq;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// Herd navigator.
    /// </summary>
    public class HerdNavigator : MonoBehaviour, INavigator
    {
        /// <summary>
        /// Init copies Curves from this container without a null check, so a missing container
        /// fails in Init; Awake only logs a warning.
        /// </summary>
        [SerializeField]
        protected CurveContainer speedCurves = null;

        /// <summary>
        /// The speed correction damping. Than more this parameter than more closed will be runners.
        /// 125.0
        /// </summary>
        [SerializeField]
        protected float speedCorrectionDamping = 125.0f;

        /// <summary>
        /// If we stay more this remaining distance we will redistribute speed.
        /// this value should be more than expected loop.
        /// 600
        /// </summary>
        [SerializeField]
        protected int noSpeedCorrectionDistance = 600;

        /// <summary>
        /// The min speed correction interval.
        /// 0.1
        /// </summary>
        [SerializeField]
        protected float minSpeedCorrectionInterval = 0.1f;

        /// <summary>
        /// The max speed correction interval.
        /// 0.3
        /// </summary>
        [SerializeField]
        protected float maxSpeedCorrectionInterval = 0.3f;

        /// <summary>
        /// The homestretch distance when we begin to recalculate finish.
        /// 100
        /// </summary>
        [SerializeField]
        protected int homestretchDistance = 100;

        /// <summary>
        /// Set by StartRace; the homestretch re-path in Update runs only while this is true.
        /// </summary>
        protected bool raceStarted = false;
        /// <summary>
        /// Set by Init; UpdateSpeed does nothing until it is true.
        /// </summary>
        protected bool IsInitialized = false;
        /// <summary>
        /// Scratch value for the next average-velocity recalculation; the time that takes effect is
        /// copied into each runner's attribute.
        /// </summary>
        protected float nextRecalcTime;
        protected Finish finish;
        /// <summary>
        /// Frame stamp for the GetRunnersDistances cache. It starts at 0, so a call during frame 0
        /// returns the still-empty dictionary.
        /// </summary>
        private int runnersDistancesUpdateFrameCount;
        /// <summary>
        /// Spread between the largest and smallest projected distance, cached together with the
        /// dictionary.
        /// </summary>
        private float absrunnersDistance;
        /// <summary>
        /// Starts at 0.01 s so the first correction pass comes almost at once; each later pass
        /// rolls it again between the min and max interval.
        /// </summary>
        private float speedCorrectionInterval = 0.01f;
        private float lastSpeedCorrectionTime;
        /// <summary>
        /// Update clears this for good once any runner's remaining distance drops to
        /// noSpeedCorrectionDistance or below.
        /// </summary>
        private bool usingSpeedCorrection;
        /// <summary>
        /// Throttles the homestretch re-path to at most once every 0.1 s.
        /// </summary>
        private float finishRecalcInterval = 0.1f;
        /// <summary>
        /// When true, the homestretch re-path stops and CalculatePath returns an array of the full
        /// length left at Vector3.zero.
        /// </summary>
        protected bool isFinished;
        private float lastFinishRecalcTime;

        protected Vector3 finishShift = Vector3.zero;

        /// <summary>
        /// Replaced by the list passed to Init; list order sets each runner's place and breaks ties
        /// in FirstRunner.
        /// </summary>
        protected IList<RunnerController.RunnerDetails> Runners = new List<RunnerController.RunnerDetails>();
        /// <summary>
        /// Reused on every recalculation; existing entries are overwritten, not cleared.
        /// </summary>
        private Dictionary<Runner, float> runnersDistances = new Dictionary<Runner, float>();
        /// <summary>
        /// Filled with Add in Init, so calling Init twice with the same runners throws on a
        /// duplicate key.
        /// </summary>
        protected Dictionary<Runner, NavRunnerAtributes> runnersAtributes = new Dictionary<Runner, NavRunnerAtributes>();

        /// <summary>
        /// Cached leader, checked against firstRunnerReculcFrame so it is found at most once per
        /// frame.
        /// </summary>
        private RunnerController.RunnerDetails firstRunner;
        private int firstRunnerReculcFrame;
        /// <summary>
        /// Seconds since StartRace, refreshed at the top of every Update.
        /// </summary>
        private float curTime;
        /// <summary>
        /// Fraction of the current runner's FinishTime that has passed; shared scratch that each
        /// runner in a loop overwrites.
        /// </summary>
        private float ratioTime;
        
        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public float startTime { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is finished.
        /// </summary>
        /// <value><c>true</c> if this instance is finished; otherwise, <c>false</c>.</value>
        public bool IsFinished
        {
            get
            {
                return this.isFinished;
            }

            set
            {
                this.isFinished = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is using speed correction.
        /// </summary>
        /// <value><c>true</c> if is using speed correction; otherwise, <c>false</c>.</value>
        public bool UseSpeedCorrection
        {
            get
            {
                return this.usingSpeedCorrection;
            }

            set
            {
                this.usingSpeedCorrection = value;
            }
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            MonoBehaviourExtensions.Check(this, "speedCurves", this.speedCurves != null, LogType.Warning);
        }

        #region INavigator implementation

        /// <summary>
        /// Starts the race.
        /// </summary>
        /// <param name="startPoint">Start point.</param>
        public virtual void StartRace(StartPointBase startPoint)
        {
            // Update compares startTime with 0, so a race started at exactly 0 s would never get
            // speed updates.
            this.startTime = Time.timeSinceLevelLoad;
            this.raceStarted = true;
        }

        /// <summary>
        /// Init the specified runners and finish.
        /// </summary>
        /// <param name="runners">Runners.</param>
        /// <param name="finish">Finish.</param>
        public virtual bool Init(IList<RunnerController.RunnerDetails> runners, bool usingSpeedCorrection, Finish finish, float pathLenght, StartPointBase startPoint)
        {
            this.Runners = runners;
            this.IsInitialized = true;
            this.finish = finish;
            // One-based counter that gives each runner its place in list order.
            int r = 0;

            // curves is the full set, curvesRevolve holds the curves used this cycle, and
            // curvesRevolveForFill holds the curves still free to draw.
            List<CurveContainer.Curve> curves = new List<CurveContainer.Curve>(this.speedCurves.Curves);
            List<CurveContainer.Curve> curvesRevolve = new List<CurveContainer.Curve>();
            List<CurveContainer.Curve> curvesRevolveForFill = new List<CurveContainer.Curve>(curves);
            CurveContainer.Curve curve;
            foreach (var runner in this.Runners)
            {
                r++;
                runner.Runner.RunnerMovingAgent.Init(new PathOptimizer(), true);
                runner.Runner.RunnerMovingAgent.UpdateRotation = true;
                var atr = new NavRunnerAtributes()
                {
                    place = r,
                    myAgent = runner.Runner.RunnerMovingAgent
                };

                // Refills the pool once every curve has been handed out. With 3 curves and 5
                // runners, runners 1–3 get three different curves in random order, and runners 4
                // and 5 get two different curves from the refilled pool. An empty container passes
                // this check and then fails when the empty pool is indexed.
                if (curvesRevolve.Count >= this.speedCurves.Curves.Count())
                {
                    curvesRevolve.Clear();
                    curvesRevolveForFill.AddRange(curves);
                }
                curve = curvesRevolveForFill[UnityEngine.Random.Range(0, curvesRevolveForFill.Count)];
                curvesRevolve.Add(curve);
                curvesRevolveForFill.Remove(curve);
                atr.curve = curve.Chart;

                this.runnersAtributes.Add(runner.Runner, atr);
            }

            // Returns true on every path that completes.
            return true;
        }

        /// <summary>
        /// Gets the runners distances.
        /// </summary>
        /// <returns>The runners distances.</returns>
        /// <param name="absDist">Abs dist.</param>
        public IDictionary<Runner, float> GetRunnersDistances(out float absDist)
        {
            // Repeat calls in the same frame return the cached dictionary and spread without
            // recomputing them.
            if (this.runnersDistancesUpdateFrameCount == Time.frameCount)
            {
                absDist = this.absrunnersDistance;
                return this.runnersDistances;
            }

            this.runnersDistancesUpdateFrameCount = Time.frameCount;
            Vector3 avgStart, avgMoveVector;
            // The average position and move direction of all runners set the axis used for the
            // projections.
            GameObjectHelper.GetAvgPositionDirection(this.Runners.Select(r => r.Runner.transform), out avgStart, out avgMoveVector);

            // Both bounds start at 0, so the leader's own value of 0 is always inside the range.
            float minD = 0;
            float maxD = 0;
            foreach (var runner in this.Runners)
            {
                // Each runner is projected against the current leader, the one with the least
                // remaining distance, so the leader's value is 0.
                float runnerDistance = GameObjectHelper.CalcProjectDistance(subject: runner.Runner.transform, reference: this.FirstRunner().Runner.transform, vector: avgMoveVector);
                if (!this.runnersDistances.ContainsKey(runner.Runner))
                {
                    this.runnersDistances.Add(runner.Runner, runnerDistance);
                }
                else
                {
                    this.runnersDistances[runner.Runner] = runnerDistance;
                }

                if (runnerDistance > maxD)
                {
                    maxD = runnerDistance;
                }

                if (runnerDistance < minD)
                {
                    minD = runnerDistance;
                }
            }

            // reduct negative
            if (minD < 0)
            {
                // Shifts every value so the lowest becomes 0. For example, 0, -3 and -8 become 8,
                // 5 and 0, and absDist becomes 8.
                float shift = minD;
                minD -= shift;
                maxD -= shift;
                for (int i = 0; i < this.Runners.Count; i++)
                {
                    this.runnersDistances[this.Runners[i].Runner] -= shift;
                }
            }

            this.absrunnersDistance = maxD - minD;
            absDist = this.absrunnersDistance;
            return this.runnersDistances;
        }

        /// <summary>
        /// Calculates the path.
        /// </summary>
        /// <returns>The path.</returns>
        /// <param name="currentPosition">Current position.</param>
        /// <param name="waypoints">Waypoints.</param>
        public Vector3[] CalculatePath(Vector3 currentPosition, Vector3[] waypoints)
        {
            // One segment per waypoint; a waypoint with no path leaves its slot null and adds
            // nothing to the result.
            Vector3[][] partialPath = new Vector3[waypoints.Length][];
            Vector3 start = currentPosition;
            Vector3 finish;
            NavMeshPath locPath = new NavMeshPath();
            int pathLength;
            int totalLength = 0;
            for (int i = 0; i < waypoints.Length; i++)
            {
                finish = waypoints[i];
                locPath.ClearCorners();
                if (NavMesh.CalculatePath(start, finish, NavMesh.AllAreas, locPath))
                {
                    // NavMesh corners start with the start position itself, so that first corner
                    // is dropped to avoid repeating the point where the previous segment ended.
                    pathLength = locPath.corners.Length - 1;
                    partialPath[i] = new Vector3[pathLength];
                    Array.Copy(locPath.corners, 1, partialPath[i], 0, pathLength);
                    // Start moves forward only when a segment succeeds, so a failed waypoint is
                    // bridged from the last point that was reached.
                    start = finish;
                    totalLength += pathLength;
                }
                else
                {
                    Debug.LogWarningFormat("Could not calculate navigation path for runner {0} (from {1} to {2})", this.gameObject.name, start, finish);
                }
            }

            Vector3[] path = new Vector3[totalLength];
            int currentIndex = 0;
            for (int i = 0; i < partialPath.Length; i++)
            {
                if (partialPath[i] == null)
                {
                    continue;
                }

                // The index still advances while isFinished is set, so the array keeps its full
                // length even though nothing is copied into it.
                if (!this.isFinished)
                {
                    Array.Copy(partialPath[i], 0, path, currentIndex, partialPath[i].Length);
                }
                currentIndex += partialPath[i].Length;
            }

            return path;
        }

        #endregion

        /// <summary>
        /// Update this instance.
        /// </summary>
        protected virtual void Update()
        {
            this.curTime = Time.timeSinceLevelLoad - this.startTime;
            // Both branches recompute speeds only on this randomized interval, not every frame.
            if (Time.timeSinceLevelLoad - this.lastSpeedCorrectionTime > this.speedCorrectionInterval)
            {
                if (this.usingSpeedCorrection)
                {
                    float absDist;
                    var distances = this.GetRunnersDistances(out absDist);

                    for (int i = 0; i < this.Runners.Count; i++)
                    {
                        Runner runner = this.Runners[i].Runner;
                        float r = runner.RunnerMovingAgent.RemainingDistance;
                        // Once any runner is this close to the end, correction is switched off and
                        // the loop breaks. Runners later in the list get no speed update in that
                        // pass.
                        if (r > this.noSpeedCorrectionDistance)
                        {
                            // recalculate corrective speed
                            float distance;
                            if (this.speedCorrectionDamping > 0 && distances.TryGetValue(runner, out distance))
                            {
                                // The correction grows with the square of the shifted distance. A
                                // distance of 8 with damping 125 gives 64 / 125 = 0.512.
                                float speedCorrection = distance * distance / this.speedCorrectionDamping;
                                // Each runner must have been passed to Init; otherwise the
                                // attribute is null when it is read.
                                runnersAtributes.TryGetValue(runner, out tempAtribute);
                                tempAtribute.CorrectiveSpeed = speedCorrection;
                            }
                        }
                        else
                        {
                            this.usingSpeedCorrection = false;
                            break;
                        }

                        // For example, 15 s elapsed against a FinishTime of 30 gives 0.5.
                        this.ratioTime = this.curTime / runner.FinishTime;
                        if (this.startTime > 0 && this.IsInitialized)
                        {
                            this.runnersAtributes.TryGetValue(runner, out tempAtribute);
                            this.UpdateSpeed(this.ratioTime, tempAtribute, runner.FinishTime);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < this.Runners.Count; i++)
                    {
                        // With correction off, the corrective speed is cleared on both the runner
                        // and its attribute, so UpdateSpeed adds nothing extra.
                        this.Runners[i].Runner.CorrectiveSpeed = 0;
                        this.runnersAtributes.TryGetValue(this.Runners[i].Runner, out tempAtribute);
                        tempAtribute.CorrectiveSpeed = 0;
                        this.ratioTime = this.curTime / this.Runners[i].Runner.FinishTime;
                        if (this.startTime > 0 && this.IsInitialized)
                        {
                            this.UpdateSpeed(this.ratioTime, tempAtribute, this.Runners[i].Runner.FinishTime);
                        }
                    }
                }

                this.lastSpeedCorrectionTime = Time.timeSinceLevelLoad;
                // A random next interval staggers the corrections so they do not fall on a fixed
                // rhythm.
                this.speedCorrectionInterval = UnityEngine.Random.Range(this.minSpeedCorrectionInterval, this.maxSpeedCorrectionInterval);
            }

            // The homestretch starts when the leader is within homestretchDistance. FirstRunner
            // throws if Runners is empty.
            if (this.raceStarted && !this.isFinished && Time.timeSinceLevelLoad - this.lastFinishRecalcTime > this.finishRecalcInterval && this.FirstRunner().Runner.RemainingDistance <= this.homestretchDistance)
            {
                for (int i = 0; i < this.Runners.Count; i++)
                {
                    Runner runner = this.Runners[i].Runner;
                    this.ratioTime = this.curTime / runner.FinishTime;
                    if (this.startTime > 0 && this.IsInitialized)
                    {
                        this.runnersAtributes.TryGetValue(runner, out tempAtribute);
                        this.UpdateSpeed(this.ratioTime, tempAtribute, runner.FinishTime);
                    }

                    Vector3 destination;
                    if (this.finish.GetDestination(runner.transform.position, out destination))
                    {
                        // Uses tempAtribute as it was last fetched; its Finishshift offset, which
                        // defaults to zero, moves the finish destination.
                        runner.SetPath(this.CalculatePath(runner.transform.position, new Vector3[] { destination + tempAtribute.Finishshift}), runner.FinishTime);
                    }
                }

                this.lastFinishRecalcTime = Time.timeSinceLevelLoad;
            }
        }

        private float CalcSpeedKoef(float averageVelocity, float ratioTime, float remainingDistance, float finishTime)
        {
            // Invalid inputs and a finished race give a factor of 0, which leaves only the shift
            // and correction terms in the speed.
            if (averageVelocity <= 0 || finishTime <= 0 || ratioTime < 0)
            {
                // wrong parameters
                return 0;
            }

            if (ratioTime >= 1f)
            {
                // finish
                return 0;
            }

            // Scales the curve so that the remaining distance is covered in the time left. With
            // 300 remaining, a FinishTime of 60, a ratio of 0.5 (30 s left) and an average curve
            // value of 8, the factor is 300 / (30 * 8) = 1.25.
            return remainingDistance / (finishTime * (1 - ratioTime) * averageVelocity);
        }

        private float CalcAverageGraphVelocity(float ratioTime, AnimationCurve curve)
        {
            if (ratioTime < 0)
                return 0;

            // The curve's last key sets its time span; the curve needs at least one key.
            float finishTime = curve[curve.length - 1].time;
            float curTime = finishTime * ratioTime;

            // Lerp clamps its input, so sampling falls from 1000 steps at the start to 100 at or
            // past the end. A ratio of 0.5 gives 550 steps.
            int steps = Mathf.RoundToInt(Mathf.Lerp(1000f, 100f, ratioTime));
            float summVelocity = 0;
            for (int i = 0; i < steps; i++)
            {
                // Samples evenly from the current point of the curve up to, but not including, its
                // last key time.
                summVelocity += curve.Evaluate(curTime + i * (finishTime - curTime) / steps);
            }

            return summVelocity / steps;
        }

        private float UpdateAverageGraphVelocity(float ratioTime, AnimationCurve curve)
        {
            float res = CalcAverageGraphVelocity(ratioTime, curve);
            return res;
        }

        /// <summary>
        /// Gets the cur speed from graph.
        /// </summary>
        /// <returns>The cur speed from graph.</returns>
        /// <param name="ratioTime">Ratio time.</param>
        /// <param name="remainingDistance">Remaining distance.</param>
        /// <param name="finishTime">Finish time.</param>
        /// <param name="atribute">Atribute.</param>
        protected float GetCurSpeedFromGraph(float ratioTime, float remainingDistance, float finishTime, NavRunnerAtributes atribute)
        {
            AnimationCurve curve = atribute.curve;
            float timeMax = curve[curve.length - 1].time;
            float time = ratioTime * timeMax;
            // The average starts at time 0, so it is computed on the first call and then
            // recomputed every 2–4 s, chosen at random for each runner.
            if (Time.timeSinceLevelLoad >= atribute.nextRecalcAvGraphVelocityTime)
            {
                float newVelocity = UpdateAverageGraphVelocity(ratioTime, curve);
                this.nextRecalcTime = Time.timeSinceLevelLoad + UnityEngine.Random.Range(2f, 4f);
                atribute.averageGraphVelocity = newVelocity;
                atribute.nextRecalcAvGraphVelocityTime = this.nextRecalcTime;
            }

            float speedKoef = this.CalcSpeedKoef(atribute.averageGraphVelocity, ratioTime, remainingDistance, finishTime);
            // The curve is read at the same fraction of its own span as the runner is of its
            // FinishTime.
            return curve.Evaluate(time) * speedKoef;
        }

        /// <summary>
        /// Updates the speed.
        /// </summary>
        /// <param name="ratioTime">Ratio time.</param>
        /// <param name="atribute">Atribute.</param>
        /// <param name="finishTime">Finish time.</param>
        protected virtual void UpdateSpeed(float ratioTime, NavRunnerAtributes atribute, float finishTime)
        {
            if (!this.IsInitialized || atribute.myAgent == null)
            {
                return;
            }

            // At a ratio of 1 or more, the agent keeps the last speed it was given.
            if (ratioTime < 1)
            {
                // Final speed is the scaled curve value plus the attribute's speedShift and
                // CorrectiveSpeed.
                float speed = this.GetCurSpeedFromGraph(ratioTime, atribute.myAgent.RemainingDistance, finishTime, atribute) + atribute.speedShift + atribute.CorrectiveSpeed; // + curt speed shift + correction speed
                atribute.myAgent.SetSpeed(speed);
            }
        }

        protected NavRunnerAtributes currentAtribute;
        /// <summary>
        /// Scratch reference shared by all the loops in Update; each TryGetValue overwrites it.
        /// </summary>
        protected NavRunnerAtributes tempAtribute;

        /// <summary>
        /// Firsts the runner.
        /// </summary>
        /// <returns>The runner.</returns>
        private RunnerController.RunnerDetails FirstRunner()
        {
            if (this.firstRunnerReculcFrame == Time.frameCount && this.firstRunner != null)
            {
                return this.firstRunner;
            }

            // First throws on an empty list. Ties keep the runner that appears earlier in the
            // list.
            this.firstRunner = this.Runners.First();
            for (int i = 1; i < this.Runners.Count; i++)
            {
                if (this.Runners[i].Runner.RemainingDistance < this.firstRunner.Runner.RemainingDistance)
                {
                    this.firstRunner = this.Runners[i];
                }
            }

            this.firstRunnerReculcFrame = Time.frameCount;
            return this.firstRunner;
        }

        /// <summary>
        /// Nav runner atributes.
        /// </summary>
        protected class NavRunnerAtributes
        {
            public float slowerForOutrunners;
            public float randomizerForFinish;
            /// <summary>
            /// Written by Update from the projected gap and added to the speed in UpdateSpeed.
            /// </summary>
            public float CorrectiveSpeed;
            public float SpeedChanger;
            public float leaderSpeedUp;
            /// <summary>
            /// Added to the curve speed in UpdateSpeed.
            /// </summary>
            public float speedShift;
            public float fix;
            public float distanceBase;
            /// <summary>
            /// One-based position in the order of the list passed to Init.
            /// </summary>
            public int place;
            public IRunnerMovingAgent myAgent;
            /// <summary>
            /// Offset added to this runner's finish destination during the homestretch re-path.
            /// </summary>
            public Vector3 Finishshift = Vector3.zero;

            /// <summary>
            /// Speed curve drawn for this runner in Init; its values are scaled by the factor from
            /// CalcSpeedKoef.
            /// </summary>
            public AnimationCurve curve;
            /// <summary>
            /// Cached average of the curve from the current ratio to the end, used as the divisor
            /// in CalcSpeedKoef.
            /// </summary>
            internal float averageGraphVelocity;
            internal float nextRecalcAvGraphVelocityTime;

            public float SnakeFixDelay = 0f;
            public bool ShouldApplyDelay = false;
            public bool InSnake = false;
            public bool TurnAhead = false;
            public bool InTurn = false;
            public bool AlowedToChangeDirection = false;
            public int TurningLeft;
            public Runner nextRunner = null;
            public Vector3 GivenVelocity;
            public float DistanceToCenter;

            public float SlowerForLeaders;
            public float HomeStraitDistance;
        }
    }
}
