/*
 * Stages a trotting race with a rolling start behind a starting gate vehicle. Initialize finds
 * which way along the Bezier trajectory the race runs, spawns the vehicle a distance behind the
 * start point and spawns the runners behind it at shuffled side offsets. It then hands the runners
 * to the herd navigator and launches DoStartScenario. That coroutine has the runners chase the
 * vehicle until its StartPointPassed event sets startPointPassed. It then starts the race, may
 * raise the leaders' priority and schedules recording before the first finish. Update can instead
 * raise the priority later, once the expected winner nears the finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Tables;
using BelnoRix.Networking;
using System.Linq;

namespace BelnoRix
{
    public class TrottingRunnerController : RunnerController
    {
        /// <summary>
        /// Adds the typed trotting runner and its lateral offset at the gate to the base race
        /// details.
        /// </summary>
        public class TrottingRunnerDetails : RunnerDetails
        {
            public TrottingRunnerDetails(TrottingRunner runner, float time) : base(runner, time)
            {
                this.Runner = runner;
            }

            public TrottingRunner Runner { get; private set; }
            /// <summary>
            /// Set to the spawn side offset in CreateRunners, then overwritten in Initialize with a
            /// random offset across the barrier width.
            /// </summary>
            public Vector3 GateDestinationShift { get; set; }
        }

        [SerializeField]
        private TrottingRunner runnerPrefab;

        [SerializeField]
        private StartingGateVehicle startingGateVehiclePrefab;

        [SerializeField]
        private BezierCurve startingGateVehicleTrajectory;

        [SerializeField]
        private float startingGateSpawnShift = 100f;

        [SerializeField]
        private float spawnAreaShift = 3f;

        [SerializeField]
        private float spawnAreaLength = 15f;

        [SerializeField]
        protected Effect raceEffect;

        [SerializeField]
        protected Effect beforeStartPointEffect;

        /// <summary>
        /// Zero makes the leaders' priority rise as soon as the race starts. A positive value makes
        /// Update raise it once the expected winner's remaining distance falls within (value / 2,
        /// value].
        /// </summary>
        [SerializeField]
        private float increasePriorotyDistance;

        private bool isPriorityIncreased;

        private float walkDestinationUpdateInterval = 0.3f;

        /// <summary>
        /// Bounds the spawn side offsets and also serves as the extra NavMesh search radius when
        /// runners spawn.
        /// </summary>
        private float startingGateBarrierWidth = 10;
        /// <summary>
        /// Side offsets still available. GetSideShift moves each picked value into
        /// startShiftUsedList and refills this list from it once it runs empty.
        /// </summary>
        private List<float> startShiftList = new List<float>();
        private List<float> startShiftUsedList = new List<float>();

        private StartingGateVehicle startingGateVehicle;

        private bool startPointPassed = false;

        private Runner winner;

        protected override void Awake()
        {
            base.Awake();

            this.Check("raceEffect", raceEffect != null, LogType.Warning);

            this.Check("beforeStartPointEffect", beforeStartPointEffect != null, LogType.Warning);

            this.Check("runnerPrefab", runnerPrefab != null, LogType.Warning);

            this.Check("stallsPrefab", startingGateVehiclePrefab != null, LogType.Warning);

            this.Check("objectsInHerdCenter", objectsInHerdCenter.Any(o => o != null), LogType.Warning);
        }

        public override bool Initialize(ICollection<CompetitorTime> competitorTimeList, StartPointBase startPoint, Finish finish, bool isInplay, ILiveOddsData liveOddsData)
        {
            base.Initialize(competitorTimeList, startPoint, finish, isInplay, liveOddsData);

            // Base initialization runs before this check, so it runs even for input rejected here.
            if (competitorTimeList == null || competitorTimeList.Count <= 0 || competitorTimeList.All(c => c == null) || startPoint == null || finish == null)
            {
                return false;
            }

            // Finds the curve parameter nearest the start point and steps 0.001 forward to get the
            // local curve direction. The race is ascending when increasing the parameter moves the
            // same way the start point faces.
            float t_start = startingGateVehicleTrajectory.GetClosestPoint(startPoint.transform.position);
            Vector3 curveDir = startingGateVehicleTrajectory.GetPointAt(t_start + 0.001f) - startingGateVehicleTrajectory.GetPointAt(t_start);
            bool isAscending = Vector3.Dot(curveDir, startPoint.transform.forward) > 0;

            Quaternion startingGateSpawnRotation;
            Vector3 startingGateVehicleSpawnPoint;
            float t_spawn, t_hide;

            startingGateVehicle = CreateStartingGateVehicle(startPoint.transform.position,
                startingGateVehicleTrajectory,
                isAscending,
                out startingGateVehicleSpawnPoint,
                out startingGateSpawnRotation,
                out t_spawn,
                out t_hide);

            // Must run before CreateRunners, which draws every runner's side offset from this
            // list.
            GenerateStartShiftList();

            var runnerDetails = CreateRunners(competitorTimeList,
                startingGateVehicleSpawnPoint,
                startingGateSpawnRotation);

            // A herd navigator failure is only logged; setup continues and still returns true.
            if (!herdNavigator.Init(runnerDetails.Cast<RunnerDetails>().ToList(), true, finish, startPoint.Distance, startPoint))
            {
                Debug.LogError("Failed to ininalize herd navigator");
            }

            foreach (var item in runnerDetails)
            {
                // Draws a uniform offset in [-5, 5] along world right, replacing the spawn offset
                // stored in CreateRunners.
                item.GateDestinationShift = Vector3.right * UnityEngine.Random.Range(-startingGateBarrierWidth / 2f, startingGateBarrierWidth / 2f);
            }

            runners = runnerDetails.Select(rd=>rd.Runner).Cast<Runner>().ToList();
            // The expected winner is the runner with the smallest FinishTime; Update watches it
            // for the priority raise.
            winner = runners.OrderBy(r => r.FinishTime).FirstOrDefault();

            RaiseInitialized();

            StartCoroutine(DoStartScenario(runnerDetails, startPoint, finish));

            return true;
        }

        private IEnumerator DoStartScenario(IEnumerable<TrottingRunnerDetails> runnerDetails, StartPointBase startPoint, Finish finish)
        {
            if (runnerDetails == null || !runnerDetails.Any() || startPoint == null || finish == null)
            {
                yield break;
            }

            // Start without delay
            this.minStartDelay = this.maxStartDelay = 0;

            // FollowStartingCar calls StartMoving again right after this.
            startingGateVehicle.StartMoving();

            if (beforeStartPointEffect != null)
            {
                beforeStartPointEffect.Play();
            }

            // Blocks until the vehicle reports the start point passed; only then does the actual
            // race start.
            yield return StartCoroutine(FollowStartingCar(runnerDetails));

            yield return StartCoroutine(StartRace(runnerDetails.Cast<RunnerDetails>().ToList(), startPoint, finish));

            // Recording begins recordingTimeBeforeFinish seconds before the earliest competitor
            // time.
            float firstRunnerTime = runnerDetails.OrderBy(rd => rd.Time).FirstOrDefault().Time;

            // With a priority distance of zero, the raise happens here right after the race
            // starts, and Update's check stays off.
            if (!isPriorityIncreased && increasePriorotyDistance == 0)
            {
                IncreasePriorityOfLeaders();
                isPriorityIncreased = true;
            }

            StartCoroutine(StartRecording(firstRunnerTime - this.recordingTimeBeforeFinish));
        }

        private StartingGateVehicle CreateStartingGateVehicle(Vector3 startPosition, BezierCurve vehicleTrajectory, bool ascendingDirection, out Vector3 spawnPoint, out Quaternion spawnRotation, out float t_spawn, out float t_hide)
        {
            spawnPoint = Vector3.zero;
            spawnRotation = Quaternion.identity;
            t_spawn = float.NaN;
            t_hide = float.NaN;

            float delta = 0.1f;

            if (startingGateVehiclePrefab == null || vehicleTrajectory == null)
            {
                return null;
            }

            float t_closestPoint = vehicleTrajectory.GetClosestPoint(startPosition);

            // The spawn point lies startingGateSpawnShift (100 by default) behind the start along
            // the curve, so the sign points against the race direction.
            t_spawn = vehicleTrajectory.GetDistantPoint(t_closestPoint, ascendingDirection ? -startingGateSpawnShift : startingGateSpawnShift, delta, out spawnPoint);

            StartingGateVehicle vehicle = Instantiate(startingGateVehiclePrefab, spawnPoint, Quaternion.identity);

            if (vehicle != null)
            {
                vehicle.transform.parent = runnerContainer != null ? runnerContainer.transform : transform;

                float d = 0.01f;
                // Looking at a point slightly ahead in the race direction makes the vehicle face
                // its travel direction. That rotation is passed back and reused for every runner.
                Vector3 pointAhead = vehicleTrajectory.GetPointAt(ascendingDirection ? t_spawn + d : t_spawn - d);
                vehicle.transform.LookAt(pointAhead);

                spawnRotation = vehicle.transform.rotation;

                // The handler sets startPointPassed, which ends FollowStartingCar's loop, and
                // switches from the pre-start effect to the race effect.
                vehicle.StartPointPassed += OnStartPointPassed;

                // The vehicle hides three times the spawn shift (300 by default) past the start in
                // the race direction.
                t_hide = vehicleTrajectory.GetDistantPoint(t_closestPoint, ascendingDirection ? startingGateSpawnShift * 3 : -startingGateSpawnShift * 3, delta);

                vehicle.SetTrajectory(vehicleTrajectory, t_spawn, t_hide, ascendingDirection);
            }

            return vehicle;
        }

        /// <summary>
        /// Runners go behind the vehicle, because refForward is the rotation applied to
        /// Vector3.back. Each stands spawnAreaShift plus a random 0 to spawnAreaLength behind it,
        /// moved sideways by a drawn offset. The point is snapped onto the NavMesh within 3 + 15 +
        /// 10 = 28 units by default, and the raw point is kept when sampling fails. Null entries
        /// are skipped and get no runner.
        /// </summary>
        private IList<TrottingRunnerDetails> CreateRunners(ICollection<CompetitorTime> competitorTimeList, Vector3 refPosition, Quaternion refRotation)
        {
            Vector3 refForward = refRotation * Vector3.back;
            Vector3 refRight = refRotation * Vector3.right;

            float spawnRadius = startingGateBarrierWidth;

            var runnerDetails = new List<TrottingRunnerDetails>(competitorTimeList.Count);

            Vector3 sideShift;

            int i = 0;
            foreach (CompetitorTime competitorTime in competitorTimeList)
            {
                if (competitorTime == null)
                {
                    continue;
                }

                sideShift = refRight * GetSideShift();

                Vector3 intermediate = refPosition + refForward * spawnAreaShift +
                    refForward * UnityEngine.Random.Range(0f, spawnAreaLength) + sideShift;
                UnityEngine.AI.NavMeshHit navMeshHit;
                bool isSuccess = UnityEngine.AI.NavMesh.SamplePosition(intermediate, out navMeshHit, spawnAreaShift + spawnAreaLength + spawnRadius, UnityEngine.AI.NavMesh.AllAreas);

                if (isSuccess)
                {
                    intermediate = navMeshHit.position;
                }

                TrottingRunner runner = CreateRunner(intermediate, refRotation);

                // The fallback number i + 1 counts only non-null entries, since i is not advanced
                // for skipped ones.
                int raceNumber = competitorTime.Competitor != null ? competitorTime.Competitor.Number : (i + 1);

                runner.name = raceNumber.ToString();

                // A null key leaves the runner with its default white colors in
                // TrottingRunner.Init.
                runner.Init(competitorTime.Competitor != null ? competitorTime.Competitor.Key : null, raceNumber);

                var runnerData = new TrottingRunnerDetails(runner, competitorTime.Time)
                {
                    GateDestinationShift = sideShift
                };

                runnerDetails.Add(runnerData);

                ++i;
            }

            return runnerDetails;
        }

        /// <summary>
        /// Draws a random offset without repeats until the pool runs empty; the used values are
        /// then moved back. The integer Random.Range excludes Count - 1, so indexes run from 0 to
        /// Count - 2, and with one value Range(0, 0) returns 0. NaN is returned when both lists are
        /// empty.
        /// </summary>
        private float GetSideShift()
        {
            if (startShiftList.Count <= 0)
            {
                startShiftList = new List<float>(startShiftUsedList);
                startShiftUsedList.Clear();
            }

            if (startShiftList.Count <= 0)
            {
                Debug.LogWarningFormat("Cannot calculate starting shift for runner");
                return float.NaN;
            }

            int index = UnityEngine.Random.Range(0, startShiftList.Count - 1);

            float startShift = startShiftList[index];

            startShiftUsedList.Add(startShift);
            startShiftList.RemoveAt(index);

            return startShift;
        }

        /// <summary>
        /// Builds 0 plus symmetric offsets whose steps grow as startSpacing * 1, * 2, * 3 and so
        /// on. The loop stops after the first offset that reaches half the barrier width. If
        /// startSpacing were 1, the list would be 0, ±1, ±3, ±6, which is seven values. The values
        /// are appended to whatever the list already holds.
        /// </summary>
        private void GenerateStartShiftList()
        {
            float i = 0;
            float startShift = 0;

            startShiftList.Add(startShift);

            while (startShift < startingGateBarrierWidth / 2)
            {
                ++i;

                startShift += startSpacing * i;
                startShiftList.Add(startShift);
                startShiftList.Add(-startShift);
            }
        }

        private TrottingRunner CreateRunner(Vector3 spawnPosition, Quaternion spawnRotation)
        {
            TrottingRunner runner = SpawnRunner(runnerPrefab, spawnPosition, spawnRotation);
            // Each spawned runner reports its finish to the base OnRunnerFinished handler.
            runner.Finished += OnRunnerFinished;
            return runner;
        }

        /// <summary>
        /// Every 0.3 seconds each runner gets the destination the vehicle assigns it. Its speed is
        /// the vehicle's speed plus the squared gap divided by 125, so a runner 10 units behind
        /// gets +0.8 to catch up. The loop ends on the first check after startPointPassed is set.
        /// </summary>
        private IEnumerator FollowStartingCar(IEnumerable<TrottingRunnerDetails> runnerDetails)
        {
            startingGateVehicle.StartMoving();

            while (!startPointPassed)
            {
                foreach (var item in runnerDetails)
                {
                    var runnerDestination = startingGateVehicle.GetDestinationForRunner(item.Runner.transform.position);
                    var deltaDistance = (runnerDestination - item.Runner.transform.position).sqrMagnitude;
                    item.Runner.Walk(new Vector3[] { runnerDestination }, startingGateVehicle.Speed + deltaDistance / 125f);
                }

                yield return new WaitForSeconds(walkDestinationUpdateInterval);
            }
        }

        private void OnStartPointPassed()
        {
            startPointPassed = true;

            if (beforeStartPointEffect != null)
            {
                beforeStartPointEffect.Stop();
            }

            if (raceEffect != null)
            {
                raceEffect.Play();
            }
        }

        /// <summary>
        /// The race effect runs from the start point until the first runner finishes.
        /// </summary>
        protected override void OnFirstRunnerFinished()
        {
            base.OnFirstRunnerFinished();

            if(raceEffect != null)
            {
                raceEffect.Stop();
            }
        }

        protected override void Update()
        {
            base.Update();

            // This fires only once, through the flag. With a priority distance of 50, it triggers
            // while the expected winner's remaining distance is in (25, 50]. A frame that jumps
            // past 25 never triggers it.
            if (!isPriorityIncreased && increasePriorotyDistance > 0 && winner != null && winner.RemainingDistance <= increasePriorotyDistance && winner.RemainingDistance > increasePriorotyDistance/2)
                {
                IncreasePriorityOfLeaders();
                isPriorityIncreased = true;
                }
        }
    }
}
