/*
 * Runs the lead-in to a jump race. It spawns one JumpsRunner per non-null CompetitorTime behind
 * the starting line, walks the runners up to the line during a timed preface, then hands them to
 * the base race logic. Initialize validates input, builds the runners and their
 * JumpsRunnerDetails, initialises the herd navigator, places the starting-line ribbon and preface
 * camera, raises the initialised event and starts DoStartScenario. That coroutine runs
 * GoToStartRibbon, then StartRace, then schedules recording. During the walk-up, each runner is
 * re-targeted at short intervals through ShortenDestByTime and GetWalkingSpeed, plus a speed
 * offset per runner kept in speedShifts.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public class JumpsRunnerController : RunnerController
    {
        /// <summary>
        /// Runners spawn between spawnAreaShift and spawnAreaShift + spawnAreaLength units behind
        /// the starting line, which is 3 to 18 units with these defaults.
        /// </summary>
        [SerializeField]
        private float spawnAreaShift = 3f;
        [SerializeField]
        private float spawnAreaLength = 15f;
        /// <summary>
        /// Total walk-up time in seconds. During the first half, runners head to one point on the
        /// line; during the second half, each heads to its nearest point on it.
        /// </summary>
        [SerializeField]
        private float prefaceDuration = 10f;

        [SerializeField]
        private JumpsRunner runnerPrefab;

        [SerializeField]
        protected Effect raceEffect;

        /// <summary>
        /// Upper clamp for the computed walk speed; zero or less turns the clamp off, as
        /// GetWalkingSpeed shows.
        /// </summary>
        [SerializeField]
        private float walkToRibbonMaxSpeed = 4f;

        [SerializeField]
        private JumpsPrefaceCameraController prefaceCameraControllerPrefab;

        [SerializeField]
        private StartingLineRibbon startingLineRibbonPrefab;

        /// <summary>
        /// Seconds between re-issued walk targets during the walk-up.
        /// </summary>
        private float walkDestinationUpdateInterval = 0.2f;

        /// <summary>
        /// Scale of the random jitter in GetWalkingSpeed; a value of 1 gives plus or minus 0.5.
        /// </summary>
        private float walkToRibbonSpeed = 1f;

        private JumpsPrefaceCameraController prefaceCameraController;

        /// <summary>
        /// Pool of sideways offsets along the starting line that GetSideShift draws from without
        /// repeats. Drawn values move to startShiftUsedList until the pool runs dry.
        /// </summary>
        private List<float> startShiftList = new List<float>();
        private List<float> startShiftUsedList = new List<float>();

        private Vector3 startingLineP1;
        private Vector3 startingLineP2;

        private StartingLineRibbon startingLineRibbon;

        /// <summary>
        /// Each runner gets one extra speed from this range at the start of the walk-up, kept in
        /// speedShifts for the whole preface.
        /// </summary>
        [SerializeField]
        private float minWalkSpeedShift;

        [SerializeField]
        private float maxWalkSpeedShift = 0.5f;

        private Dictionary<JumpsRunnerDetails, float> speedShifts = new Dictionary<JumpsRunnerDetails, float>();

        protected override void Awake()
        {
            base.Awake();

            this.Check("runnerPrefab", runnerPrefab != null, LogType.Error);

            this.Check("raceEffect", raceEffect != null, LogType.Error);

            this.Check("runnerPrefab", runnerPrefab != null, LogType.Error);

            this.Check("objectsInHerdCenter", objectsInHerdCenter.Any(o => o != null), LogType.Error);

            this.Check("prefaceCameraControllerPrefab", prefaceCameraControllerPrefab != null, LogType.Error);
        }

        /// <summary>
        /// Returns false when the list is null, empty or all null, or when startPoint or finish is
        /// null; base.Initialize has already run by then. The start point is used as a StartPoint2
        /// to get the two ends of the starting line.
        /// </summary>
        public override bool Initialize(ICollection<CompetitorTime> competitorTimeList, StartPointBase startPoint, Finish finish, bool isInplay, BelnoRix.Networking.ILiveOddsData liveOddsData)
        {
            base.Initialize(competitorTimeList, startPoint, finish, isInplay, liveOddsData);

            if (competitorTimeList == null || competitorTimeList.Count <= 0 || competitorTimeList.All(c => c == null) || startPoint == null || finish == null)
            {
                return false;
            }

            var startPassableObstacle2 = startPoint as StartPoint2;

            var startingLine = startPassableObstacle2.StartingLine(out startingLineP1, out startingLineP2);
            var startingLineMagnitude = startingLine.magnitude;

            GenerateStartShiftList(startingLineP1, startingLineP2, competitorTimeList.Count);

            // The mask joins the start point's navigation area with the prefab agent's own areas,
            // and it is used both for spawn sampling and for every runner's agent.
            int navLayerMask = NavigationLayerManager.GetAreaMask(startPoint.NavLayer) | runnerPrefab.RunnerMovingAgent.AreaMask;
            var runnerDetails = CreateRunners(competitorTimeList, navLayerMask, startingLineP1, startingLineP2, startPoint.StallsForwardDirection);

            if (!herdNavigator.Init(runnerDetails.ToList<RunnerDetails>(), true, finish, startPoint.Distance, startPoint))
            {
                Debug.LogWarning("Failed to ininalize herd navigator");
            }

            // Replaces the GateDestinationShift set in CreateRunners with a random world-x offset
            // of up to half the line length either way, for example within ±5 for a 10-unit line.
            foreach (var runnerDetail in runnerDetails)
            {
                runnerDetail.GateDestinationShift = Vector3.right * UnityEngine.Random.Range(-startingLineMagnitude / 2f, startingLineMagnitude / 2f);
            }

            runners = runnerDetails.Select(rd => rd.Runner).Cast<Runner>().ToList();

            SetUpRope(startPoint, runners.Count);

            CreateCameraController(startPoint.transform.position, startPoint.transform.rotation);

            RaiseInitialized();

            // Initialize returns true at once; the walk-up and race start go on in this coroutine
            // over later frames.
            StartCoroutine(DoStartScenario(runnerDetails, startPoint, finish));

            return true;
        }

        /// <summary>
        /// Returns null and leaves stalls unset when no ribbon prefab is assigned. The ribbon is
        /// sized for the start point's maximum runner count: a maximum of 12 with startSpacing 2
        /// gives a 24-unit ribbon.
        /// </summary>
        public StartingLineRibbon SetUpRope(StartPointBase startPoint, int competitorCount)
        {
            if (startingLineRibbonPrefab == null)
            {
                return null;
            }

            startingLineRibbon = Instantiate(startingLineRibbonPrefab, startPoint.transform.position, startPoint.StallsRotation);
            // The ribbon also serves as the base class's stalls object and is reparented next to
            // this controller.
            stalls = startingLineRibbon;
            if (stalls != null && transform.parent != null)
            {
                stalls.transform.parent = transform.parent;
            }

            var maxPossibleCompetitorCount = startPoint.MaxRunnerCount(startSpacing);
            var ribbonLength = maxPossibleCompetitorCount;

            ribbonLength = Mathf.Max(0, ribbonLength);

            if (startingLineRibbon != null)
            {
                startingLineRibbon.Init(startPoint, ribbonLength * startSpacing);
            }

            return startingLineRibbon;
        }

        private void CreateCameraController(Vector3 position, Quaternion rotation)
        {
            prefaceCameraController = Instantiate(prefaceCameraControllerPrefab, position, rotation);
            prefaceCameraController.transform.parent = this.transform.parent;
        }

        /// <summary>
        /// Each step waits for the coroutine before it to finish.
        /// </summary>
        private IEnumerator DoStartScenario(IEnumerable<JumpsRunnerDetails> runnerDetails, StartPointBase startPoint, Finish finish)
        {
            if (runnerDetails == null || runnerDetails.Any() == false || startPoint == null || finish == null)
            {
                yield break;
            }

            yield return StartCoroutine(GoToStartRibbon(runnerDetails, startingLineP1, startingLineP2, startPoint.StartDestinationFactor));
            yield return StartCoroutine(StartRace(runnerDetails.Cast<RunnerDetails>().ToList(), startPoint, finish));

            // The earliest competitor time minus recordingTimeBeforeFinish is passed on; for
            // example, 60 - 5 gives 55.
            var firstRunnerTime = runnerDetails.OrderBy(rd => rd.Time).FirstOrDefault().Time;

            StartCoroutine(StartRecording(firstRunnerTime - recordingTimeBeforeFinish));
        }

        /// <summary>
        /// Null entries are skipped, so the result can be shorter than competitorTimeList. Each
        /// spawn point is p1 plus a random distance along the line and a random depth behind it,
        /// snapped to the nearest NavMesh point within the combined search radius. If sampling
        /// fails, the unsnapped point is kept.
        /// </summary>
        private IList<JumpsRunnerDetails> CreateRunners(ICollection<CompetitorTime> competitorTimeList, int navLayerMask, Vector3 p1, Vector3 p2, Vector3 forward)
        {
            var result = new List<JumpsRunnerDetails>(competitorTimeList.Count);
            var viewVector = -1 * forward;
            var linelength = (p2 - p1).magnitude;
            var shift = (p2 - p1).normalized;

            var number = 0;

            foreach (var competitorTime in competitorTimeList)
            {
                if (competitorTime == null)
                {
                    continue;
                }

                var currentSideShift = shift * GetSideShift();

                var randomPosition = p1 + viewVector * spawnAreaShift + viewVector * UnityEngine.Random.Range(0f, spawnAreaLength) + shift * UnityEngine.Random.Range(0f, linelength);

                UnityEngine.AI.NavMeshHit hit;
                var positionIsValid = UnityEngine.AI.NavMesh.SamplePosition(randomPosition, out hit, spawnAreaShift + spawnAreaLength + linelength, navLayerMask);

                if (positionIsValid)
                {
                    randomPosition = hit.position;
                }

                // Facing is forward turned by a random yaw between -45 and +45 degrees.
                var randomRotation = Quaternion.Euler(0f, UnityEngine.Random.value * 90f - 45f, 0f) * forward;

                var runner = CreateRunner(randomPosition, Quaternion.LookRotation(randomRotation));
                // A runner without a competitor is numbered by its 1-based position among the
                // non-null entries.
                var runnerNumber = competitorTime.Competitor != null ? competitorTime.Competitor.Number : number + 1;
                runner.name = runnerNumber.ToString();

                runner.RunnerMovingAgent.AreaMask = navLayerMask;
                runner.Init(competitorTime.Competitor != null ? competitorTime.Competitor.Key : null, runnerNumber);

                var runnerDetails = new JumpsRunnerDetails(runner, competitorTime.Time)
                {
                    GateDestinationShift = currentSideShift
                };

                result.Add(runnerDetails);

                number++;
            }

            return result;
        }

        /// <summary>
        /// Draws a random offset from startShiftList and moves it to startShiftUsedList. Once the
        /// pool is empty it is refilled from the used list: with 3 generated values, the fourth
        /// call starts a new round over the same 3. Returns NaN with a warning when neither list
        /// holds any value.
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

            var randomIndex = UnityEngine.Random.Range(0, startShiftList.Count);

            var result = startShiftList[randomIndex];
            startShiftUsedList.Add(result);
            startShiftList.RemoveAt(randomIndex);
            return result;
        }

        /// <summary>
        /// Appends count random distances between 0 and the line length to startShiftList.
        /// </summary>
        private void GenerateStartShiftList(Vector3 p1, Vector3 p2, int count)
        {
            var linelength = (p2 - p1).magnitude;
            for (int i = 0; i < count; i++)
            {
                startShiftList.Add(linelength * UnityEngine.Random.value);
            }
        }

        /// <summary>
        /// Every spawned runner is subscribed to OnRunnerFinished.
        /// </summary>
        private JumpsRunner CreateRunner(Vector3 spawnPosition, Quaternion spawnRotation)
        {
            var result = SpawnRunner<JumpsRunner>(runnerPrefab, spawnPosition, spawnRotation);
            result.Finished += OnRunnerFinished;
            return result;
        }

        /// <summary>
        /// Speed offsets are drawn once per runner; Dictionary.Add throws if the same details
        /// object is added twice.
        /// </summary>
        private IEnumerator GoToStartRibbon(IEnumerable<JumpsRunnerDetails> runnerDetails, Vector3 p1, Vector3 p2, float startDestinationFactor)
        {
            var startWalkToRibbonTime = Time.timeSinceLevelLoad;

            var startingLineCenter = p1 + (p2 - p1) * startDestinationFactor;

            foreach (var runnerDetail in runnerDetails)
            {
                speedShifts.Add(runnerDetail, UnityEngine.Random.Range(minWalkSpeedShift, maxWalkSpeedShift));
            }

            // Phase one runs for the first half of prefaceDuration. Every runner aims at the line
            // point at startDestinationFactor, where 0.5 is the midpoint. Targets are re-issued
            // every walkDestinationUpdateInterval, or every frame once less than one interval of
            // the half remains.
            while (Time.timeSinceLevelLoad - startWalkToRibbonTime < prefaceDuration / 2f)
            {
                foreach (var runnerDetail in runnerDetails)
                {
                    var currentPosition = runnerDetail.Runner.transform.position;
                    var vectorToDest = (startingLineCenter - currentPosition);
                    var currentDestination = ShortenDestByTime(vectorToDest, startWalkToRibbonTime, prefaceDuration) + currentPosition;
                    var currentSpeed = GetWalkingSpeed(currentPosition, currentDestination) + speedShifts[runnerDetail];

                    runnerDetail.Runner.Walk(new Vector3[] { currentDestination }, currentSpeed);
                }

                if (prefaceDuration / 2f - (Time.timeSinceLevelLoad - startWalkToRibbonTime) > walkDestinationUpdateInterval)
                {
                    yield return new WaitForSeconds(walkDestinationUpdateInterval);
                }
                else
                {
                    yield return null;
                }
            }

            var iteration = 0;
            // Phase two runs until prefaceDuration ends, and each runner aims at its nearest point
            // on the p1-p2 segment.
            while (Time.timeSinceLevelLoad - startWalkToRibbonTime < prefaceDuration)
            {
                foreach (var rd in runnerDetails)
                {
                    var currentPosition = rd.Runner.transform.position;
                    var startPosition = VectorHelper.GetClosestSegmentPoint(currentPosition, p1, p2);

                    var vectorToDest = startPosition - currentPosition;
                    var currentDestination = ShortenDestByTime(vectorToDest, startWalkToRibbonTime, prefaceDuration) + currentPosition;
                    var currentSpeed = GetWalkingSpeed(currentPosition, currentDestination) + speedShifts[rd];

                    rd.Runner.Walk(new Vector3[] { currentDestination }, currentSpeed);

                    // Raises the ready event once, after prefaceDuration - 1.5 seconds, which is
                    // 8.5 with the default 10.
                    if (AreRunnersReady == false && Time.timeSinceLevelLoad - startWalkToRibbonTime > prefaceDuration - 1.5f)
                    {
                        RaiseRunnersReady();
                    }

                    var delay = 0.5f * UnityEngine.Random.value;
                    // On the first pass, runners are re-targeted one by one with random pauses of
                    // up to 0.5 s. On later passes, or when less time remains than the pause, the
                    // loop waits one frame and leaves the foreach after the current runner.
                    if (iteration == 0 && prefaceDuration - (Time.timeSinceLevelLoad - startWalkToRibbonTime) > delay)
                    {
                        yield return new WaitForSeconds(delay);
                    }
                    else
                    {
                        yield return null;
                        break;
                    }
                }

                iteration++;
                // The phase ends once less than one update interval of the preface remains.
                if (prefaceDuration - (Time.timeSinceLevelLoad - startWalkToRibbonTime) > walkDestinationUpdateInterval)
                {
                    yield return new WaitForSeconds(walkDestinationUpdateInterval);
                }
                else
                {
                    break;
                }
            }
            yield return null;
        }

        /// <summary>
        /// Scales the vector by a factor that grows from 0.8 at the start to 1.0 at
        /// delayBeforeStart. For example, 5 s into a 10 s preface gives 0.9, so a 10-unit vector
        /// becomes 9. Past delayBeforeStart the factor keeps rising above 1.
        /// </summary>
        public Vector3 ShortenDestByTime(Vector3 moveVector, float startWalkToRibbonTime, float delayBeforeStart)
        {
            float growFactor = 0.8f;
            var factor = growFactor + (1 - growFactor) * (Time.timeSinceLevelLoad - startWalkToRibbonTime) / delayBeforeStart;

            return moveVector * factor;
        }

        /// <summary>
        /// Speed grows with the squared distance, plus a random jitter of ±walkToRibbonSpeed/2. A
        /// target 10 units away gives 100 / 125 = 0.8, so 0.3 to 1.3 with the default jitter, then
        /// clamped to 0..walkToRibbonMaxSpeed. Callers add the speed offset after this clamp, so
        /// the final speed can exceed the maximum by up to maxWalkSpeedShift.
        /// </summary>
        public float GetWalkingSpeed(Vector3 runnerPosition, Vector3 startPosition)
        {
            var sqrDistance = (startPosition - runnerPosition).sqrMagnitude;
            var speed = walkToRibbonSpeed * (UnityEngine.Random.value - 0.5f) + sqrDistance / 125;
            if (walkToRibbonMaxSpeed > 0f)
            {
                speed = Mathf.Clamp(speed, 0f, walkToRibbonMaxSpeed);
            }
            return speed;
        }

        protected override void OnFirstRunnerFinished()
        {
            base.OnFirstRunnerFinished();

            // The race effect stops as soon as the first runner finishes.
            if (raceEffect != null)
            {
                raceEffect.Stop();
            }
        }

        /// <summary>
        /// Pairs a runner with its time and keeps it typed as JumpsRunner, so the walk-up coroutine
        /// can call Walk.
        /// </summary>
        public class JumpsRunnerDetails : RunnerDetails
        {
            public JumpsRunnerDetails(JumpsRunner runner, float time) : base(runner, time)
            {
                this.Runner = runner;
            }

            public JumpsRunner Runner { get; private set; }

            /// <summary>
            /// Set in CreateRunners from GetSideShift, then replaced in Initialize.
            /// </summary>
            public Vector3 GateDestinationShift { get; set; }
        }
    }
}
