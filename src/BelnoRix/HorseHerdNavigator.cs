/*
 * Steers and paces a herd of horse runners over a race on a NavMesh. Init sorts runners by Time,
 * gives every agent one shared area mask and its own HorsePathOptimizer, and StartRace sets
 * per-runner speed offsets and starts the coroutines. For the first three seconds UpdateSpeed
 * defers to the base class; after that each runner gets its own VelocityFix coroutine, which
 * builds a steering vector from neighbours, the herd centre, fence distance and turn state, and
 * UpdateVelocity turns that vector into the agent velocity. Update re-applies the velocity and
 * rotates runners every frame, while UpdateSpeed sums the per-runner offsets into a clamped speed.
 * All coroutines share instance fields as scratch space, and each pass finishes its reads and
 * writes before it yields.
 */
namespace BelnoRix
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.AI;


    /// <summary>
    /// Runner order in Runners is read with IndexOf on each pass, so a runner's list position
    /// decides whether it counts among the prizePlaces leaders, who its nextRunner is and which
    /// finish rules apply to it.
    /// </summary>
    public class HorseHerdNavigator : HerdNavigator ,INavigator
    {
        /// <summary>
        /// When true, runners from list index 5 on get neighbour separation in the last
        /// VelFixDistanceToDisable units, as long as they are within
        /// DistanceToFenceToKeepSeperation of the fence.
        /// </summary>
        [SerializeField]
        private bool seperateBeforeFinish = true;
        /// <summary>
        /// Gates the stretching adjustment of fix in VelocityFix; StartRace sets it to true
        /// whatever the inspector value is.
        /// </summary>
        [SerializeField]
        private bool enableFix = true;
        #region constants
        /// <summary>
        /// Herds smaller than this count get the extra fence-distance push in turns.
        /// </summary>
        private int amountOfHorsesToImplementRestrictment = 10;
        /// <summary>
        /// Herds of at least this many runners get a small random sideways jitter near the herd
        /// centre.
        /// </summary>
        private int amountOfHorsesToPreventSoldiers = 15;

        private const int StartLogickMaxDelay = 2;

        /// <summary>
        /// Range for the random scale on the agent's DesiredVelocity in each steering pass, so the
        /// base term is between half and one and a half times the desired velocity.
        /// </summary>
        private float minVelFactor = 0.5f;
        private float maxVelFactor = 1.5f;
        /// <summary>
        /// Shift passed to HorsePathOptimizer.AngleDir when working out which side of the herd
        /// centre a runner is on; CorelateParametersWithRunnersCount lowers it by its count-based
        /// step.
        /// </summary>
        private float herdCenterShift = 2f;
        /// <summary>
        /// Divisor in StrechHorde: fix = counter / StrechParameter - 5, so with 7 the first runner
        /// visited gets about -4.86 and the seventh gets -4.
        /// </summary>
        [SerializeField]
        protected float StrechParameter = 7f;
        /// <summary>
        /// Number of steering passes the snake correction lingers after InSnake clears, while the
        /// runner stays too close to the fence.
        /// </summary>
        private int snakeFixDuration = 100;
        private float maxDistanceToCenter = 5f;
        /// <summary>
        /// Length of the short sideways NavMesh probe that decides farFromFence; multiplied by
        /// MaxNeigborDistSqr it also gives the 30-unit probe that measures DIstanceToFence.
        /// </summary>
        private float navMeshRayLenght = 0.3f;
        /// <summary>
        /// Weight on the dot product of heading and direction to the herd centre; with 0.5, the
        /// amount taken off the random side push lies between 0 and 0.5.
        /// </summary>
        private float toHerdCenterCoef = 0.5f;
        /// <summary>
        /// Per-place stagger added to FinishTime in StartRace: the runner at index n gets n * 0.15,
        /// so index 4 ends up 0.6 later than index 0.
        /// </summary>
        [SerializeField]
        private float aditionalStepBetweenHorses = 0.15f;
        /// <summary>
        /// Bounds for the summed speed in UpdateSpeed after the start phase; all offsets together
        /// can't move a runner outside 15 to 21 with the defaults.
        /// </summary>
        [SerializeField]
        private float MinSpeedClamp = 15f;
        [SerializeField]
        private float MaxSpeedClamp = 21f;
        /// <summary>
        /// Limit on the stretching target for fix: trailing runners are drawn toward -7 at most,
        /// and the other target is clamped to 0..7.
        /// </summary>
        [SerializeField]
        private float StrechingHordeFix = 7f;
        /// <summary>
        /// Slerp rate for the self-rotation in Update. There is one value for the whole herd, and
        /// the finish-phase separation sets it to 4 or 12 for everyone each time any runner passes
        /// through that branch.
        /// </summary>
        private float RotationSpeed = 5f;
        private const int MaxSpeedShiftAfterFinish = 4;
        private const float TurnAheadSideMovement = 4f;


        private const float BehindHordeSnakeFix = 0.5f;
        private const float DistanceForAditionalSnakeFix = 8.5f;
        /// <summary>
        /// Base part of the SlowerForLeaders target that SmoothSpeed eases the prize places toward.
        /// </summary>
        [SerializeField]
        private float BaseSpeedOfsetForLeaders = 0.3f; 
        private const int DistanceToApplyStreching = 3;
        private const int DistanceToDisableStreching = 10;
        private const float DistanceToFenceToApplyStreching = 3.5f;
        /// <summary>
        /// With true, turn detection can't overwrite a stored turn side with zero or InTurn with
        /// false, so both stick until the home-straight branch clears them.
        /// </summary>
        [SerializeField]
        protected bool mustBeInTurn = true;
        /// <summary>
        /// Forward weight added in UpdateVelocity when the new direction turns sharply away from
        /// the heading.
        /// </summary>
        [SerializeField]
        private float SharpVelocitySmoothment = 6.2f;
        /// <summary>
        /// Angle in degrees under which Update rotates a runner straight toward its velocity.
        /// </summary>
        [SerializeField]
        private int AngleToApllyVelocityRotation = 5;
        /// <summary>
        /// Angle in degrees above which UpdateVelocity adds forward weight to damp a sharp change
        /// of direction.
        /// </summary>
        [SerializeField]
        private int AngleToApplyVelocitySmoothment = 12;
        [SerializeField]
        private float notInTurnSideMovementPower = 15f;
        /// <summary>
        /// Scale on the fence polynomial in UpdateVelocity.
        /// </summary>
        [SerializeField]
        private float distanceToFencePolinomKoef = 1f;
        private float givenVelocitySlower = 1f;
        private float basicTurnPower = 12.5f;
        private float maxDirectWayInfluence = 0.05f;
        private const float StrechingSpeed = 0.07f;
        private const float DistanceToCenterToSlowDown = 9f;
        private const float SlowingForOutrunnersStep = 0.01f;
        private const int MinPlaceToUseSeperation = 4;
        private const int DistanceToFenceToKeepSeperation = 19;
        /// <summary>
        /// Squared radius for finish-phase separation neighbours, about 7.07 units.
        /// </summary>
        private const int DistanceToAplySeperationForNeighborSqr = 50;
        private const float SeperationMinGivenVelLerp = 0.8f;
        private const float SeperationMaxGivenVelocityLerp = 0.9f;
        private const float SeperationRotationSpeed = 4f; 
        private const float WithoutSeperationMinGivenVelLerp = 0.6f;
        private const float WithoutSeperationMaxGivenVelocityLerp = 0.8f;
        private const float WithoutSeperationRotationSpeed = 12f;
        private const float FightDistanceInfluence = 2.5f;
        private const float FightRemainingDistanceInfluence = 0.05f;
        private const int FightAditionalSpeedWindow = 5;
        private const float FightSpeedLerp = 0.1f;
        /// <summary>
        /// Compared with a squared gap, about 3.87 units, between a runner and the one ahead, and
        /// also with a plain remaining distance of 15.
        /// </summary>
        private const float SlowingDistanceSqr = 15f;
        private const float DistanceToAdmitFinishing = 30f;
        private const float SlowingStep = 0.1f;
        private const float IncreaceRotationSpeedStep = 2.5f;
        private const float SlowingStepBeforeFinish = 0.01f;
        private const float SpeedUpStepForLeaders = 0.015f;
        /// <summary>
        /// Squared gap of about 17.3 units beyond which a prize-place runner that has passed the
        /// one ahead adds to slowerForOutrunners.
        /// </summary>
        private const float DistanceForLeadersToSPeedUpSQr = 300f;
        private const float SlowerStepForNonLeaders = 0.02f;
        private const float MaxPowerOfComfDistanceOnFinishStrate = 0.6f;
        private const float MinComfortDistanceOnFinishStrate = 0.5f;
        private const float MaxComfortDistanceOnFinishStrate = 3f;
        private const float LerpTimeFix = 0.1f;
        private const int AngleToAssureDirectionChange = 25;
        private const int TimeToIgnoreChange = 40;

        private const float MaxPowerOfComfortDistance = 0.5f;
        private const float MaxMultiplierInsideComfortDistance = 0.5f;
        private const float MinComfortDistance = 1.2f;
        private const float MinPowerOfComfortDistance = 0.4f;
        private const float MinMutiplayerInsideComfortDistance = 0.4f;
        private const float MaxComfortDistance = 1.5f;
        /// <summary>
        /// Squared radius of 10 units for steering neighbours. The same value is the 100-unit
        /// margin before the home straight and the multiplier that makes the 30-unit fence probe.
        /// </summary>
        private const float MaxNeigborDistSqr = 100f;

        /// <summary>
        /// Remaining distance that splits the herd-steering branch of VelocityFix from the finish
        /// branch; UpdateVelocity and Update use the same 350 as a literal.
        /// </summary>
        private const int VelFixDistanceToDisable = 350;

        private const int DistanceToFenceToApllySmoothment = 5;

        private const float MinAligmentForce = 0.1f;
        private const float MaxAligmentForce = 0.4f;

        private const float SteeringKoef = 1f;
        private const float TooCloseToFenceDistance = 0.73f;

        private const float MinVelCheckRate = 0.01f;
        private const float MaxVelCheckRate = 0.1f;
        /// <summary>
        /// Angle in degrees between heading and steering vector above which the vector to the next
        /// waypoint is added.
        /// </summary>
        private const int GivenVelFixAngle = 15;
        private const float NotCloseToFenceTurnPower = 3f;
        private const float LerpWithPreviousSpeed = 0.5f;
        private const float SmallAmountDistanceMultiplayer = 5f;
        private const float RandomPreventSoldiersNumber = 0.1f;

        private const float ShiftForBlockerPower = 15f;   
        private const float SpeedCorection = 0.00001f;
        private const int WaypointShiftPower = 50;
        private const int MaxSpeedForNonLeaders = 20;
        private const float BaseSpeedFixOffset = 5f;

        /// <summary>
        /// Range in seconds for the random waits between coroutine starts and between steering
        /// passes; SlowUpdate waits the maximum each time.
        /// </summary>
        private const float MinTimeToWhait = 0.12f;
        private const float MaxTimeToWhait = 0.2f;
        /// <summary>
        /// Raises the lower wait bound outside turns: 0.12 * 1.5 = 0.18, so runners outside a turn
        /// wait 0.18 to 0.2 seconds.
        /// </summary>
        private const float NotInTurnTimeRangeMultiplaeyr = 1.5f;
        /// <summary>
        /// Seconds StartVelocityFix waits before it ends the start phase.
        /// </summary>
        private const float DelayBeforeStartingVelocityFix = 3f;

        /// <summary>
        /// Scale on the normalised steering vector before UpdateVelocity blends it with the current
        /// heading.
        /// </summary>
        private const float GivenVelocityNormalizedMultiplayer = 2.5f;
        private const float TurnPowerIncreamentStep = 0.1f;
        /// <summary>
        /// Half-width of the random sideways offset a runner gets once it enters the finish branch.
        /// </summary>
        private const float FinishShiftDistance = 1.5f;

        private const float AditionalSharpMovementFix = 0.5f;
        /// <summary>
        /// Limit for slowerForOutrunners, which is clamped to ±3.1, and the constant term of the
        /// fence polynomial in UpdateVelocity.
        /// </summary>
        private const float MaxSlowerForOutrunners = 3.1f;
        private const int PlaceOfPreFinishFithInitializator = 2;

        private const int PurpleAndWalkable = 9;
        private const int Walkable = 1;
        private const int GreenAndWalkable = 17;
        private const int PurpleGreenWalkable = 25;         

        #endregion



        #region privates

        /// <summary>
        /// The first three runners after Init's sort by Time. SetPersonalParameters gives them the
        /// distance-based speed bonus, and the finish branch compares other runners against them.
        /// </summary>
        private Runner leader;
        private Runner secLeader;
        private Runner thirdLeader;

        /// <summary>
        /// Mean position of all runners. Update recomputes it every frame in the steered phase, and
        /// each VelocityFix pass reads it.
        /// </summary>
        private Vector3 toHerdCenter;

        /// <summary>
        /// Neighbour-force parameters; CalculateNeighborContribution draws new random values for
        /// them on every call before it uses them.
        /// </summary>
        private float comfortDistance = -1f;

        private Vector3 fixVector = Vector3.zero;
        private Vector3 velocityVector = Vector3.zero;
        private float _multiplierInsideComfortDistance = -1f;
        private float powerOfComfortDistance = -1f;

        private float distanceToWaypointSquared = 0f;

        /// <summary>
        /// Steering result handed from a VelocityFix pass to UpdateVelocity within the same pass.
        /// One field serves every runner's coroutine, which works only because a pass does not
        /// yield between writing and reading it.
        /// </summary>
        private Vector3 givenVelocity = Vector3.zero;

        private Vector3 myPoint;
        private Vector3 nextPoint;

        /// <summary>
        /// Range for the random blend factor in UpdateVelocity; higher values keep more of the
        /// runner's current heading. All runners share it, and the finish-phase separation branch
        /// switches it.
        /// </summary>
        private float MinGivenVelLerp = 0.5f;   
        private float MaxGivenVelocityLerp = 0.9f;
        /// <summary>
        /// Scale from total path length to the leaders' distanceBase: with totalPath 1000 the
        /// runner at index 0 gets 0.1 and index 2 gets 0.3.
        /// </summary>
        private float DistanceIntoSpeedultiplayer = 0.0001f;
        /// <summary>
        /// Number of leading list positions treated as prize places. These get the leader speed
        /// shaping in SmoothSpeed and skip the stretching and the non-leader finish rules.
        /// </summary>
        private int prizePlaces = 4;

        /// <summary>
        /// Becomes true when the start phase ends; from then on Update rotates runners itself,
        /// because StartVelocityFix switches off agent rotation runner by runner.
        /// </summary>
        private bool UseSelfRotation = false;
        private int m_finishingPlace;

        /// <summary>
        /// Turn and snake push strengths; CorelateParametersWithRunnersCount shifts them by a step
        /// that depends on the runner count.
        /// </summary>
        private float notInSnakeTurnPower = 5f;
        private float inSnakeFixPower = 9.3f;
        private float inSnakeAndCloseToFenceFixPower = 6.5f;

        private float farFromFenceTurnPower = 5f;
        private float weryFarFromFenceTurnPower = 2.2f;

        private float maxNotInTurnSnakeFix = 5f;
        private float notInTurnAndCloseToFenceSnakeFix = 5f;

        /// <summary>
        /// Scratch copies of turn-detection output for the current pass; the per-runner values are
        /// kept on the attributes.
        /// </summary>
        private bool inTurn;
        private int turningLeft;
        private RunnerController runnerController;

        private bool shouldApplyDelay;

        /// <summary>
        /// Fence state from the sideways probes of the current pass. farFromFence is true when no
        /// edge lies within navMeshRayLenght on the turn side, and tooCloseToFence is true when an
        /// edge lies within TooCloseToFenceDistance.
        /// </summary>
        private bool farFromFence = false;
        private RaycastHit snakeCheckFix;
        private NavMeshHit hit;
        private HorseNavMeshMovingAgent snakeAhead;
        private bool tooCloseToFence;
        private bool alowedToChangeDirection = true;


        private float distanceToCenterFloat;
        private bool behindHorde;
        private bool UsingNewNavmesh;
        private int trueTurn;

        /// <summary>
        /// Distance to the NavMesh edge from the long side probe; VelocityFix writes it and
        /// UpdateVelocity's fence polynomial reads it in the same pass.
        /// </summary>
        private float DIstanceToFence;
        private bool turnAhead;

        /// <summary>
        /// Side result from AngleDir, compared with TurningLeft to decide on an extra turn push.
        /// </summary>
        private int hordeCenterRelativePosition;
        /// <summary>
        /// One HorsePathOptimizer per runner, created in Init and handed to that runner's moving
        /// agent; VelocityFix reads waypoints and turn state from it.
        /// </summary>
        private Dictionary<Runner, HorsePathOptimizer> runnersOptimizers = new Dictionary<Runner, HorsePathOptimizer>();

        /// <summary>
        /// Upper bound of the random SpeedChanger cuts in SetPersonalParameters and StrechHorde.
        /// </summary>
        protected float maxSpeedChangerForLeaders = 4f;
        private RaycastHit hitPysics;
        #endregion

        private NavMeshMovingAgent blocker = null;

        bool needToSLowVelocity = true;

        private Vector3 ForwardAwerage = Vector3.zero;

        private Vector3 VelocityAverage = Vector3.zero;

        #region Debug
        private int counter = 0;
        #endregion

        /// <summary>
        /// Set once a runner comes within DistanceToAdmitFinishing; Update then only straightens
        /// runners in their last 5 units.
        /// </summary>
        private bool finished = false;

        /// <summary>
        /// Scratch rotation target, reused for each runner in Update.
        /// </summary>
        private Quaternion targetRotation = Quaternion.identity;

        private bool smoothVelocity;
        protected float totalPath;
        /// <summary>
        /// True from StartRace until the delay in StartVelocityFix ends. During that start phase
        /// UpdateSpeed defers to the base class and Update does no custom steering.
        /// </summary>
        private bool raceWasStarted = false;
        private Vector3 GivenVel = Vector3.zero;

        /// <summary>
        /// Scratch attributes for Update, kept apart from currentAtribute, which the coroutines
        /// use.
        /// </summary>
        private HerdNavigator.NavRunnerAtributes updateAtribute;

        /// <summary>
        /// Sets per-runner offsets, staggers finish times and stores the home-straight distance
        /// from each runner's optimizer, then schedules the timed mask switches and the delayed
        /// start of steering. It must follow Init, which creates the optimizers that the lookup
        /// here reads.
        /// </summary>
        public override void StartRace(StartPointBase startPoint)
        {
            base.StartRace(startPoint);

            HorsePathOptimizer runnerOptimizer;
            int delay = 0;

            foreach (RunnerController.RunnerDetails details in Runners)
            {
                this.runnersOptimizers.TryGetValue(details.Runner, out runnerOptimizer);

                enableFix = true;
                SetPersonalParameters(details.Runner, details);

                // delay counts the runners already handled, so the runner at list index n adds n *
                // aditionalStepBetweenHorses.
                details.Runner.FinishTime += (aditionalStepBetweenHorses * delay);
                delay++;

                this.runnersAtributes.TryGetValue(details.Runner, out this.currentAtribute);

                float temp;
                // The out value is stored as HomeStraitDistance, which VelocityFix compares with
                // RemainingDistance to decide when turn detection stops.
                runnerOptimizer.CalculateTurns(out temp);
                currentAtribute.HomeStraitDistance = temp;
            }

            // Marks the start phase; StartVelocityFix clears it after
            // DelayBeforeStartingVelocityFix seconds.
            raceWasStarted = true;

            // Each layer with a non-zero switch time gets a coroutine that toggles its area bits
            // after that many seconds; Init already merged the zero-time layers.
            foreach (StartPointBase.Layers layer in startPoint.AditionalLayersParams)
            {
                if (layer.TimeToSwitch != 0f)
                {
                    StartCoroutine(DisableAditionalMasks(layer.TimeToSwitch, layer.Layer));
                }
            }

            StartCoroutine(StartVelocityFix());
        }

        /// <summary>
        /// In debug mode only, draws a fixed label at the bottom left of the screen on every GUI
        /// pass.
        /// </summary>
        private void OnGUI()
        {
            if (!DebugManager.IsDebugMode)
            {
                return;
            }

            GUI.Label(new Rect(0f, Screen.height - 30, 100f, 30f), "New Behavior");
        }

        /// <summary>
        /// Sorts the runner list by Time, gives all agents one shared area mask, picks the three
        /// leaders and attaches a new HorsePathOptimizer to each agent. It always returns true.
        /// </summary>
        public override bool Init(
            IList<RunnerController.RunnerDetails> runners, 
            bool usingSpeedCorrection, 
            Finish finish, 
            float totalLenght,
            StartPointBase startPoint)
        {
            // Selection sort by ascending Time, done in place on the caller's list before the base
            // class sees it. Times 3, 1, 2 become 1, 3, 2 after i = 0 and 1, 2, 3 after i = 1; the
            // strict test keeps the earlier runner as min on equal times.
            for (int i = 0; i < runners.Count - 1; i++)
            {
                int min = i;
                for (int k = i + 1; k < runners.Count; k++)
                {
                    if (runners[k].Time < runners[min].Time)
                    {
                        min = k;
                    }
                }

                var t = runners[i];
                runners[i] = runners[min];
                runners[min] = t;
            }

            base.Init(runners, usingSpeedCorrection, finish, totalLenght, startPoint);

            Runners = runners;

            this.totalPath = totalLenght;

            this.trueTurn = startPoint.TrueTurn;

            // The first runner's mask, plus every layer whose switch time is zero, becomes the
            // mask for all runners, so the whole herd walks the same areas.
            if (Runners.Any() && Runners.FirstOrDefault() != null && Runners.First().Runner.RunnerMovingAgent != null)
            {
                int firstRunnerLayer = Runners.First().Runner.RunnerMovingAgent.AreaMask;
                foreach (StartPointBase.Layers layer in startPoint.AditionalLayersParams)
                {
                    if (layer.TimeToSwitch == 0f)
                    {
                        firstRunnerLayer |= NavigationLayerManager.GetAreaMask(layer.Layer);
                    }
                }

                foreach (RunnerController.RunnerDetails runner in Runners)
                {
                    runner.Runner.RunnerMovingAgent.AreaMask = firstRunnerLayer;
                }
            }

            this.finish = finish;

            // The leaders are fixed here from the sorted order; with fewer than three runners the
            // missing ones stay null.
            this.leader = Runners.Count() > 0 ? Runners[0].Runner : null;
            this.secLeader = Runners.Count() > 1 ? Runners[1].Runner : null;
            this.thirdLeader = Runners.Count() > 2 ? Runners[2].Runner : null;

            HorsePathOptimizer pathFixer;

            foreach (RunnerController.RunnerDetails runner in Runners)
            {
                // Dictionary.Add throws on a runner that is already present, so each runner may
                // appear only once, and Init can't run twice with the same runners on one
                // instance.
                HorsePathOptimizer steeringKoef = new HorsePathOptimizer();
                this.runnersOptimizers.Add(runner.Runner, steeringKoef);
                this.runnersOptimizers.TryGetValue(runner.Runner, out pathFixer);

                // The agent gets its optimizer and keeps rotating itself until StartVelocityFix
                // turns that off.
                runner.Runner.RunnerMovingAgent.Init(steeringKoef, true);
                runner.Runner.RunnerMovingAgent.UpdateRotation = true;
            }

            return true;
        }

        /// <summary>
        /// Leaders get a distanceBase that grows with their list place and a random
        /// SlowerForLeaders from -5.5 to 0. Other runners get, by chance, a random cut of up to
        /// maxSpeedChangerForLeaders in SpeedChanger. UpdateSpeed adds both values into the speed
        /// sum.
        /// </summary>
        private void SetPersonalParameters(Runner runner, RunnerController.RunnerDetails detailes)
        {
            if (runner == leader || runner == secLeader || runner == thirdLeader)
            {
                this.runnersAtributes.TryGetValue(runner, out this.currentAtribute);
                this.currentAtribute.distanceBase = (Runners.IndexOf(detailes) + 1) * this.totalPath * DistanceIntoSpeedultiplayer;

                this.currentAtribute.SlowerForLeaders = Random.Range(-5.5f, 0f);
            }
            else
            {
                // Random.Range with ints excludes the upper bound: for 10 runners only 0 passes
                // (below 1), one chance in 10; for 15 runners 0 and 1 pass (below 1.5), two
                // chances in 15.
                if (Random.Range(0, Runners.Count) < Runners.Count * 0.1f)
                {
                    HerdNavigator.NavRunnerAtributes tempAtributes;
                    this.runnersAtributes.TryGetValue(runner, out tempAtributes);

                    tempAtributes.SpeedChanger -= Random.Range(0, maxSpeedChangerForLeaders);
                }
            }
        }

        /// <summary>
        /// step = 5.5 - 0.15 * count is subtracted from the turn and snake powers. With 10 runners
        /// the step is 4, so notInSnakeTurnPower falls from 5 to 1; from 37 runners the step is
        /// negative and the powers grow. Each call applies the step again on top of earlier calls.
        /// </summary>
        private void CorelateParametersWithRunnersCount()
        {
            float newTurnPower = (12f - 6.5f);

            float step = newTurnPower - 0.15f * Runners.Count;
            this.notInSnakeTurnPower -= step;

            this.maxNotInTurnSnakeFix -= step;

            this.inSnakeFixPower -= step;
            this.inSnakeAndCloseToFenceFixPower -= step;

            this.notInTurnSideMovementPower -= step;
            this.farFromFenceTurnPower = 0f;
            this.weryFarFromFenceTurnPower = 0f;

            this.basicTurnPower -= step;
            this.herdCenterShift -= step;
        }

        /// <summary>
        /// Public entry that sets the comfort parameters and then adapts the turn powers to the
        /// runner count; Runners must already be set by Init.
        /// </summary>
        public void SetParametrs()
        {
            powerOfComfortDistance = Random.Range(0, 1);
            _multiplierInsideComfortDistance = Random.Range(0, 1);
            comfortDistance = 1;

            CorelateParametersWithRunnersCount();
        }

        /// <summary>
        /// Plain mean of runner positions; an empty list leaves the centre at the origin instead of
        /// dividing by zero.
        /// </summary>
        private void GetAveragePosition()
        {
            Vector3 sum = Vector3.zero;
            int count = Runners.Count;

            foreach (RunnerController.RunnerDetails runner in Runners)
            {
                sum += runner.Runner.transform.position;
            }

            this.toHerdCenter = count > 0 ? (sum / count) : Vector3.zero;
        }

        /// <summary>
        /// Runs one smoothing pass over all runners every few calls: fix halves toward zero, the
        /// prize places ease SlowerForLeaders toward a place-based target, and the other runners
        /// drop most of their SpeedChanger.
        /// </summary>
        private void SmoothSpeed()
        {
            counter++;
            // The call threshold grows with totalPath. For 1000 it is about 7.09, so a pass
            // happens on the 8th call, roughly every 1.6 seconds at SlowUpdate's 0.2-second rate.
            // Below about 750 the threshold is under 1, so every call makes a pass.
            if (counter > 0.0243867f * totalPath - 17.2973f)
            {
                smoothVelocity = true;
                counter = 0;
            }
            
            if (smoothVelocity)
            {
                foreach (RunnerController.RunnerDetails details in Runners)
                {
                    Runner runner = details.Runner;

                    this.runnersAtributes.TryGetValue(runner, out this.tempAtribute);
                    this.tempAtribute.fix = Mathf.Lerp(
                        this.tempAtribute.fix,
                        0f,
                        0.5f);
                    if (Runners.IndexOf(details) < prizePlaces)
                    {
                        // Target is (prizePlaces - index) * 0.1 + BaseSpeedOfsetForLeaders: 0.7
                        // for index 0 down to 0.4 for index 3 with the defaults, approached 20%
                        // per pass.
                        this.tempAtribute.SlowerForLeaders = Mathf.Lerp(
                                   this.tempAtribute.SlowerForLeaders,
                            (prizePlaces - Runners.IndexOf(details)) * 0.1f + BaseSpeedOfsetForLeaders,
                            0.2f);
                    }
                    else
                    {
                        // Runners outside the prize places keep a tenth of any SpeedChanger on
                        // each pass.
                        if (this.tempAtribute.SpeedChanger != 0f)
                        {
                            this.tempAtribute.SpeedChanger = Mathf.Lerp(
                                this.tempAtribute.SpeedChanger,
                                0f,
                                0.9f);
                        }
                    }
                }
            }
            smoothVelocity = false;
        }
        /// <summary>
        /// After the delay, toggles the given layer's area bits in the shared mask and assigns the
        /// result to every runner. XOR clears those bits if the mask has them and sets them if it
        /// doesn't. The mask is read from the runner at index 1, so the herd needs at least two
        /// runners.
        /// </summary>
        private IEnumerator DisableAditionalMasks(float delay, NavigationLayer hole)
        {
            if (Runners[0].Runner.RunnerMovingAgent == null)
            {
                yield break;
            }

            yield return new WaitForSeconds(delay);

            int mask = Runners[1].Runner.RunnerMovingAgent.AreaMask;

            mask ^= NavigationLayerManager.GetAreaMask(hole);
            foreach (RunnerController.RunnerDetails runner in Runners)
            {
                runner.Runner.RunnerMovingAgent.AreaMask = mask;
            }
        }
        /// <summary>
        /// Gives runners graded fix values starting from a random list index. The first loop walks
        /// from that index toward the end of the list, then the second wraps from index 0 up to the
        /// starting index. counter rises across both loops, so runners visited later get a higher
        /// fix. Runners near the front get a random SpeedChanger cut; the others have SpeedChanger
        /// reset to zero or, by chance in the first loop, also get a cut.
        /// </summary>
        private void StrechHorde()
        {
            int rand = Random.Range(0, Runners.Count - 1);
            int splitter = rand;
            int counter = 1;
            while (rand < Runners.Count - 1)
            {
                HerdNavigator.NavRunnerAtributes atribute;
                this.runnersAtributes.TryGetValue(Runners[rand].Runner, out atribute);

                // With StrechParameter 7, counter 1 gives about -4.86 and counter 14 gives -3.
                atribute.fix = counter / StrechParameter - 5f;

                if (rand < 4)
                {
                    atribute.SpeedChanger -= Random.Range(0, maxSpeedChangerForLeaders);
                }
                else 
                { 
                    if (Random.Range(0, Runners.Count) < Runners.Count * 0.1f)
                    {
                        atribute.SpeedChanger -= Random.Range(0, maxSpeedChangerForLeaders);
                    }
                    else
                    {
                        atribute.SpeedChanger = 0f;
                    }
                }
                
                rand++;
                counter++;
            }

            int i = 0;
            while (i < splitter)
            {
                HerdNavigator.NavRunnerAtributes atribute;
                this.runnersAtributes.TryGetValue(Runners[i].Runner, out atribute);

                atribute.fix = counter / StrechParameter - 5f;

                if (i <= 4)
                {
                    atribute.SpeedChanger -= Random.Range(0, maxSpeedChangerForLeaders);
                }
                else
                {
                    atribute.SpeedChanger = 0f;
                }
                i++;
                counter++;
            }

        }
        /// <summary>
        /// Returns one neighbour's share of the steering vector: a push away from the other runner,
        /// scaled by random comfort parameters, plus part of the other runner's velocity. It also
        /// sets InSnake on currentAtribute when the other runner sits just in front, so the caller
        /// must first have fetched the current runner's attributes into currentAtribute.
        /// </summary>
        public Vector3 CalculateNeighborContribution(Runner current, Runner other)
        {

            // Mid-race the comfort parameters stay in narrow positive bands. In the last 350 units
            // the multiplier inside the comfort zone is -0.6, which turns the push into a pull for
            // close neighbours.
            if (current.RemainingDistance > VelFixDistanceToDisable)
            {
                powerOfComfortDistance = Random.Range(MinPowerOfComfortDistance, MaxPowerOfComfortDistance);
                _multiplierInsideComfortDistance = Random.Range(MinMutiplayerInsideComfortDistance, MaxMultiplierInsideComfortDistance);
                comfortDistance = Random.Range(MinComfortDistance, MaxComfortDistance);
            }
            else
            {
                powerOfComfortDistance = Random.Range(0f, 0.6f);
                _multiplierInsideComfortDistance = -0.6f;
                comfortDistance = Random.Range(0.5f, 3f);
            }

            Vector3 contribution = Vector3.zero;
            Vector3 distance = other.transform.position - current.transform.position;
            float comfortDistanceSquare;
            float distSqrMag = distance.sqrMagnitude;

            comfortDistanceSquare = comfortDistance * comfortDistance;

            // -distance / |distance|² points away from the other runner with length 1 /
            // |distance|; a neighbour 2 units away gives a push of length 0.5.
            contribution = distance / -(distSqrMag);

            if (distSqrMag < comfortDistanceSquare)
            {
                contribution *= _multiplierInsideComfortDistance;
                
            }
            if (powerOfComfortDistance > 0f)
            {
                // Scales by twice the comfort distance times its power: comfort distance 1.4 and
                // power 0.45 multiply the push by 1.26.
                contribution *= (comfortDistance + comfortDistance) * powerOfComfortDistance;
            }

            // Alignment term: 10% to 40% of the neighbour's velocity, which pulls nearby runners
            // toward a common heading.
            contribution += other.RunnerMovingAgent.Velocity * Random.Range(MinAligmentForce, MaxAligmentForce);

            // Within 3 units, measures the gap from a point one unit ahead of this runner (forward
            // is unit length) to the other runner; a gap under about 1.41 units sets InSnake.
            if (distSqrMag < 9f)
            {
                distance = other.transform.position - (current.transform.position + current.transform.forward);
                distSqrMag = distance.sqrMagnitude;
                if (distSqrMag < 2f)
                {
                    this.currentAtribute.InSnake = true;
                }
            }

            return contribution * SteeringKoef;
        }

        /// <summary>
        /// Ends the start phase after three seconds, so from then on UpdateSpeed and Update use
        /// this class's logic. Each runner loses agent rotation and gets its own VelocityFix
        /// coroutine, started 0.12 to 0.2 seconds apart so their passes don't line up. SlowUpdate
        /// starts after the last runner.
        /// </summary>
        private IEnumerator StartVelocityFix()
        {
            yield return new WaitForSeconds(DelayBeforeStartingVelocityFix);

            raceWasStarted = false;
            UseSelfRotation = true;
            foreach (RunnerController.RunnerDetails details in Runners)
            {
                Runner runner = details.Runner;
                runner.RunnerMovingAgent.UpdateRotation = false;
                yield return new WaitForSeconds(Random.Range(MinTimeToWhait, MaxTimeToWhait));
                StartCoroutine(VelocityFix(details));
            }

            StartCoroutine(SlowUpdate());
        }

        /// <summary>
        /// Calls SmoothSpeed every 0.2 seconds until StopAllCoroutines ends it at the finish.
        /// </summary>
        private IEnumerator SlowUpdate()
        {
            while (true)
            {
                SmoothSpeed();
                yield return new WaitForSeconds(MaxTimeToWhait);
            }
        }

        /// <summary>
        /// Steering loop for one runner. Each pass picks the runner ahead in the list, refreshes
        /// turn state, builds a steering vector (herd branch above 350 units remaining, finish
        /// branch below), hands it to UpdateVelocity and waits. Every shared scratch field is
        /// rewritten in the pass before it is used.
        /// </summary>
        private IEnumerator VelocityFix(RunnerController.RunnerDetails runnerDetail)
        {
            // turnSpeed is local, so each runner keeps its own ramp across passes.
            float turnSpeed = 0f;
            while (true)
            {
                float realtimeSinceStartup = Time.realtimeSinceStartup;
                Runner myRunner = runnerDetail.Runner;
                this.runnersAtributes.TryGetValue(myRunner, out this.currentAtribute);

                // nextRunner is the runner one list place ahead, re-read each pass because IndexOf
                // follows the current list order; index 0 has none.
                if (Runners.IndexOf(runnerDetail) != 0)
                {
                    currentAtribute.nextRunner = Runners[Runners.IndexOf(runnerDetail) - 1].Runner;
                }
                else
                {
                    currentAtribute.nextRunner = null;
                }

                HorsePathOptimizer runnerOptimizer = null;
                this.runnersOptimizers.TryGetValue(myRunner, out runnerOptimizer);

                this.nextPoint = runnerOptimizer.GetNextWaypoint;

                // Turn detection runs while RemainingDistance is above HomeStraitDistance minus
                // 100; with HomeStraitDistance 400 it stops at 300 remaining, and from then on the
                // turn state is cleared.
                if (currentAtribute.HomeStraitDistance - MaxNeigborDistSqr < myRunner.RemainingDistance)
                {
                    runnerOptimizer.TurnDetection(
                        out this.turningLeft,
                        out this.turnAhead,
                        out this.alowedToChangeDirection,
                        myRunner.transform.position,
                        myRunner.transform.forward);

                    this.currentAtribute.AlowedToChangeDirection = this.alowedToChangeDirection;
                    if (this.turningLeft != 0 || !this.mustBeInTurn)
                    {
                        this.currentAtribute.TurningLeft = this.turningLeft;
                    }
                    this.currentAtribute.TurnAhead = this.turnAhead;


                    this.turningLeft = this.currentAtribute.TurningLeft;
                    this.inTurn = runnerOptimizer.InTurn;

                    if (inTurn || !this.mustBeInTurn)
                    {
                        this.currentAtribute.InTurn = inTurn;
                    }
                    
                }
                else
                {
                    this.currentAtribute.InTurn = false;
                    this.currentAtribute.TurningLeft = 0;
                    this.currentAtribute.TurnAhead = false;
                }

                // The turn push ramps up by 0.1 per pass in a turn, up to basicTurnPower, and
                // drops to zero as soon as the runner leaves the turn. Reaching 12.5 takes 125
                // passes, about 15 to 25 seconds of turning.
                if (!this.currentAtribute.InTurn)
                {
                    turnSpeed = 0f;
                }
                else
                {
                    turnSpeed = Mathf.Clamp(turnSpeed + TurnPowerIncreamentStep, 0f, this.basicTurnPower);
                }
                
                if (myRunner.RemainingDistance > VelFixDistanceToDisable)
                {
                    // A non-zero trueTurn from the start point replaces the detected turn side for
                    // the whole herd-steering branch.
                    if (this.trueTurn != 0)
                    {
                        this.currentAtribute.TurningLeft = trueTurn;
                        if (this.currentAtribute.TurningLeft != 0 && this.trueTurn != this.currentAtribute.TurningLeft)
                        {
                            this.currentAtribute.TurningLeft = 0;
                        } 
                    }
                    
                    this.velocityVector = Vector3.zero;

                    this.fixVector = Vector3.zero;

                    // Distance and unit direction to the herd centre that Update computed in the
                    // latest frame.
                    this.myPoint = myRunner.transform.position;

                    Vector3 pointDistance = this.myPoint - this.toHerdCenter;


                    this.distanceToCenterFloat = pointDistance.magnitude;
                    this.currentAtribute.DistanceToCenter = this.distanceToCenterFloat;

                    Vector3 fromMeToHerd = (this.toHerdCenter - myRunner.transform.position);

                    Vector3 runnerTodirection = fromMeToHerd / Mathf.Abs(this.currentAtribute.DistanceToCenter);
                    float dotProduct = Vector3.Dot(myRunner.transform.forward, runnerTodirection);
                    dotProduct = dotProduct * this.toHerdCenterCoef;

                    // nextRunner is null for the runner at index 0, which then measures from its
                    // own position. The leader reaches this only while RemainingDistance is above
                    // VelFixDistanceToDisable.
                    Vector3 diretionRelativePos = this.nextPoint - (this.currentAtribute.nextRunner != null ? this.currentAtribute.nextRunner.transform.position : myRunner.transform.position);
                    Vector3 diretionMeToCenter = this.toHerdCenter - myRunner.transform.position;

                    // InSnake starts the lingering correction with a full snakeFixDuration
                    // countdown.
                    if (this.currentAtribute.InSnake)
                    {
                        this.currentAtribute.ShouldApplyDelay = true;
                        this.currentAtribute.SnakeFixDelay = this.snakeFixDuration;

                        if (this.currentAtribute.TurningLeft == 0 && this.trueTurn != 0)
                        {
                            this.turningLeft = this.trueTurn;
                        }
                    }
                    this.hordeCenterRelativePosition = HorsePathOptimizer.AngleDir(diretionRelativePos, diretionMeToCenter, herdCenterShift);

                    //calculate if runner is behind horde center
                    this.behindHorde = Vector3.Dot(runnerTodirection, myRunner.transform.forward) > 0f;

                    // Short probe toward the turn side on the runner's own areas: no edge within
                    // 0.3 units means farFromFence.
                    this.farFromFence = !NavMesh.Raycast(
                        myRunner.transform.position,
                        myRunner.transform.position + (myRunner.transform.right * (this.currentAtribute.TurningLeft * navMeshRayLenght)),
                        out this.hit,
                        myRunner.RunnerMovingAgent.AreaMask);

                    // Probe of 0.73 units over all areas (-1); an edge within it means
                    // tooCloseToFence.
                    this.tooCloseToFence = NavMesh.Raycast(
                        myRunner.transform.position,
                        myRunner.transform.position + (myRunner.transform.right * TooCloseToFenceDistance * currentAtribute.TurningLeft),
                        out this.hit,
                        -1);


                    // Long probe of 0.3 * 100 = 30 units; its hit distance becomes DIstanceToFence
                    // for this pass and for UpdateVelocity.
                    NavMesh.Raycast(
                        myRunner.transform.position,
                        myRunner.transform.position + (myRunner.transform.right * this.currentAtribute.TurningLeft * navMeshRayLenght * MaxNeigborDistSqr),
                        out this.hit,
                        myRunner.RunnerMovingAgent.AreaMask);

                    this.DIstanceToFence = this.hit.distance;

                    if (Runners.Count < this.amountOfHorsesToImplementRestrictment && farFromFence)
                    {
                        this.currentAtribute.InSnake = false;
                    }
                    // A runner with open ground on the turn side drops InSnake, so only the delay
                    // carries the correction.
                    if (farFromFence)
                    {
                        this.currentAtribute.InSnake = false;
                    }


                    // Countdown: while the delay runs without InSnake, each pass near the fence
                    // costs one step, and reaching zero ends the delay and re-arms the full count.
                    // Away from the fence the delay ends at once.
                    if (this.currentAtribute.InSnake || this.currentAtribute.ShouldApplyDelay)
                    {
                        if (this.currentAtribute.ShouldApplyDelay && !this.currentAtribute.InSnake)
                        {
                            if (tooCloseToFence)
                            {
                                this.currentAtribute.SnakeFixDelay--;
                                if (this.currentAtribute.SnakeFixDelay <= 0)
                                {
                                    this.currentAtribute.ShouldApplyDelay = false;
                                    this.currentAtribute.SnakeFixDelay = this.snakeFixDuration;
                                }
                            }
                            else
                            {
                                this.currentAtribute.ShouldApplyDelay = false;
                            }
                        }
                    }

                    // Sums CalculateNeighborContribution over runners within 10 units; those calls
                    // may also set InSnake for the steps that follow.
                    for (int index = 0; index < Runners.Count; index++)
                    {
                        if (myRunner != Runners[index].Runner)
                        {
                            Vector3 distanceBetweenNeighbor = myRunner.transform.position - Runners[index].Runner.transform.position;
                            if (distanceBetweenNeighbor.sqrMagnitude < MaxNeigborDistSqr)
                            {
                                this.fixVector += CalculateNeighborContribution(myRunner, Runners[index].Runner);
                            }
                        }
                    }

                    // Base vector: the neighbour sum plus the agent's desired velocity scaled by
                    // 0.5 to 1.5.
                    this.velocityVector = this.fixVector + myRunner.RunnerMovingAgent.DesiredVelocity * Random.Range(this.minVelFactor, this.maxVelFactor);

                    // Snake corrections push away from the turn side (minus right * TurningLeft),
                    // and they stack. Behind the herd, more than 8.5 from the centre, in a turn
                    // and too close to the fence, the push is 9.3 * (0.5 + 1 + 1 + 1) + 6.5 =
                    // 39.05 with the defaults, less 9.3 if farFromFence.
                    if (this.currentAtribute.InSnake || this.currentAtribute.ShouldApplyDelay)
                    {
                        if (behindHorde)
                        {
                            this.velocityVector -= (myRunner.transform.right * this.currentAtribute.TurningLeft * this.inSnakeFixPower * BehindHordeSnakeFix);
                        }

                        if (behindHorde && this.currentAtribute.DistanceToCenter > DistanceForAditionalSnakeFix)
                        {
                            this.velocityVector -= (myRunner.transform.right * this.currentAtribute.TurningLeft * this.inSnakeFixPower );
                        }

                        this.velocityVector -= (myRunner.transform.right * this.inSnakeFixPower  * this.currentAtribute.TurningLeft);

                        if (currentAtribute.InTurn)
                        {
                            this.velocityVector -= (myRunner.transform.right * this.currentAtribute.TurningLeft * this.inSnakeFixPower);
                        }

                        if (this.tooCloseToFence)
                        {
                            this.velocityVector -= (myRunner.transform.right * this.inSnakeAndCloseToFenceFixPower * this.currentAtribute.TurningLeft);
                        }

                        if (farFromFence)
                        {
                            this.velocityVector += (myRunner.transform.right * this.currentAtribute.TurningLeft * this.inSnakeFixPower);
                        }

                    }

                    if (behindHorde && currentAtribute.InTurn)
                    {
                        if (!currentAtribute.InTurn && currentAtribute.DistanceToCenter > this.maxDistanceToCenter)
                        {
                            this.velocityVector += fromMeToHerd * this.currentAtribute.DistanceToCenter;
                        }
                    }

                    // In a turn the vector gains the ramped turnSpeed, the fence distance and
                    // small random pulls toward the next waypoint on the turn side, and it loses
                    // snake power when the fence is close.
                    if (currentAtribute.InTurn)
                    {
                        this.velocityVector += (myRunner.transform.right * (this.currentAtribute.TurningLeft * turnSpeed));
                        this.velocityVector += (this.nextPoint - myRunner.transform.position) * Random.Range(0f, this.maxDirectWayInfluence);

                        //the bigger the value the faster the turn
                        this.velocityVector += (myRunner.transform.right * this.currentAtribute.TurningLeft * this.DIstanceToFence);

                        if (!tooCloseToFence)
                        {
                            this.velocityVector += (myRunner.transform.right * this.currentAtribute.TurningLeft * NotCloseToFenceTurnPower);
                        }
                        if (!this.currentAtribute.InSnake && !this.currentAtribute.ShouldApplyDelay)
                        {
                            //Snake fix, increase turn speed if not in snake
                            this.velocityVector += (this.nextPoint - myRunner.transform.position) * Random.Range(0f, this.maxDirectWayInfluence);
                            this.velocityVector += (myRunner.transform.right * this.currentAtribute.TurningLeft * this.notInSnakeTurnPower);
                        }

                        if (!farFromFence)
                        {
                            this.velocityVector -= myRunner.transform.right * this.inSnakeFixPower * this.currentAtribute.TurningLeft;
                        }

                        if (this.tooCloseToFence)
                        {
                            velocityVector -= myRunner.transform.right * this.inSnakeAndCloseToFenceFixPower * currentAtribute.TurningLeft;
                        }

                        if (farFromFence)
                        {
                            this.velocityVector += (myRunner.transform.right * this.currentAtribute.TurningLeft * this.weryFarFromFenceTurnPower);
                        }
                    }
                    else
                    {
                        // Outside a turn, a snake correction takes 5 away from the turn side, or
                        // 10 when too close. The side push toward the turn side totals 15 with the
                        // default notInTurnSideMovementPower, or 22.5 when tooCloseToFence.
                        if (this.currentAtribute.InSnake || this.currentAtribute.ShouldApplyDelay)
                        {
                            this.velocityVector -= (myRunner.transform.right * this.maxNotInTurnSnakeFix * currentAtribute.TurningLeft);
                            if (tooCloseToFence)
                            {
                                this.velocityVector -= (myRunner.transform.right * this.notInTurnAndCloseToFenceSnakeFix * currentAtribute.TurningLeft);
                            }
                        }
                        if (tooCloseToFence)
                        {
                            this.velocityVector += myRunner.transform.right * this.currentAtribute.TurningLeft * this.notInTurnSideMovementPower / 2f;
                        }

                        if (this.farFromFence)
                        {
                            this.velocityVector += myRunner.transform.right * this.currentAtribute.TurningLeft * this.notInTurnSideMovementPower ;
                        }
                        else 
                        {
                            this.velocityVector += myRunner.transform.right * this.currentAtribute.TurningLeft * this.notInTurnSideMovementPower ;
                        }
                    }


                    // When AngleDir puts the herd centre on a different side from the turn,
                    // turnSpeed is added once more.
                    if (this.hordeCenterRelativePosition != this.currentAtribute.TurningLeft && this.currentAtribute.InTurn)
                    {

                        this.velocityVector += myRunner.transform.right * (this.currentAtribute.TurningLeft * turnSpeed);
                    }

             
                    // With room on the turn side: one unit of push toward it, plus a random side
                    // term of up to farFromFenceTurnPower, less the weighted centre dot product.
                    if (!tooCloseToFence)
                    {
                        this.velocityVector += myRunner.transform.right * this.currentAtribute.TurningLeft;
                        this.velocityVector += myRunner.transform.right * (Random.Range(0f, farFromFenceTurnPower) - Mathf.Abs(dotProduct));
                        // Grows as the fence gets closer: 4 / DIstanceToFence. A zero fence
                        // distance adds no push.
                        if (this.DIstanceToFence > 0f)
                        {
                            this.velocityVector += myRunner.transform.right * this.currentAtribute.TurningLeft * (TurnAheadSideMovement / this.DIstanceToFence);
                        }
                    }

                    if (farFromFence)
                    {
                        this.velocityVector += transform.right * this.currentAtribute.TurningLeft * this.farFromFenceTurnPower;
                    }

                    // Small herds in a turn with open ground get a push of five times the fence
                    // distance toward the turn side; 10 units of fence distance add 50.
                    if (Runners.Count != 0 && Runners.Count < this.amountOfHorsesToImplementRestrictment && farFromFence && this.currentAtribute.InTurn)
                    {
                        this.velocityVector += (myRunner.transform.right * currentAtribute.TurningLeft * (DIstanceToFence * 5f));
                    }

                    // In large herds, runners within 8.5 of the centre get a sideways jitter of
                    // ±0.1.
                    if (Runners.Count != 0 && Runners.Count >= this.amountOfHorsesToPreventSoldiers && currentAtribute.DistanceToCenter < DistanceForAditionalSnakeFix)
                    {
                        this.velocityVector += (myRunner.transform.right * Random.Range(-RandomPreventSoldiersNumber, RandomPreventSoldiersNumber));
                    }



                    // Stretching for runners outside the prize places that are in a turn or have
                    // one ahead and are not hugging the fence. Beyond 3 from the centre, fix eases
                    // 7% per pass toward a target. With more than 3.5 of fence room the target is
                    // -DistanceToCenter clamped to -7 (5 from the centre gives -5). Otherwise, for
                    // runners ahead of the centre and within 10 + 0.3 per runner of it, the target
                    // is DistanceToCenter / 10 clamped to 0..7 (5 gives 0.5).
                    if (Runners.IndexOf(runnerDetail) >= prizePlaces && this.currentAtribute.TurningLeft != 0 && !tooCloseToFence)
                    {


                        if (enableFix)
                        {
                            if (currentAtribute.TurnAhead || currentAtribute.InTurn)
                            {
                                if (this.currentAtribute.DistanceToCenter > DistanceToApplyStreching)
                                {
                                    if (this.currentAtribute.DistanceToCenter < DistanceToDisableStreching + Runners.Count * 0.3f || DIstanceToFence > DistanceToFenceToApplyStreching)
                                    {
                                        if (behindHorde && DIstanceToFence > DistanceToFenceToApplyStreching || !behindHorde && DIstanceToFence > DistanceToFenceToApplyStreching)
                                        {
                                            this.currentAtribute.fix = Mathf.Lerp(
                                                this.currentAtribute.fix,
                                                Mathf.Clamp(-this.currentAtribute.DistanceToCenter, -this.StrechingHordeFix, 0f),
                                                StrechingSpeed);
                                        }
                                        else if (!behindHorde || (behindHorde && this.currentAtribute.DistanceToCenter < DistanceToApplyStreching))
                                        {
                                            this.currentAtribute.fix = Mathf.Lerp(
                                            this.currentAtribute.fix,
                                            Mathf.Clamp((this.currentAtribute.DistanceToCenter / 10), 0, this.StrechingHordeFix),
                                            StrechingSpeed);
                                        }
                                    }
                                }
                            }
                        }
                        if (!enableFix)
                        {
                            this.currentAtribute.fix = 0f;
                        }
                    }

                    // Steering vector plus the agent's desired velocity, with givenVelocitySlower
                    // scaling the steering part.
                    this.givenVelocity = this.velocityVector;

                    if (needToSLowVelocity)
                    {
                        this.givenVelocity = this.velocityVector * this.givenVelocitySlower + myRunner.RunnerMovingAgent.DesiredVelocity;
                    }

                    // If the result strays more than 15° from the heading, the whole vector to the
                    // next waypoint is added, and it outweighs the rest when the waypoint is far
                    // away.
                    if (Vector3.Angle(myRunner.transform.forward, this.givenVelocity) > GivenVelFixAngle)
                    {
                        this.givenVelocity += this.nextPoint - myRunner.transform.position;
                    }

                    // Runners more than 9 from the centre move slowerForOutrunners by 0.01 per
                    // pass, down when ahead of the centre and up when behind, within ±3.1; from 0
                    // it takes 310 passes to reach a bound. Nearer the centre the value falls 30%
                    // per pass toward zero.
                    if (this.currentAtribute.DistanceToCenter > DistanceToCenterToSlowDown)
                    {
                        if (!behindHorde)
                        {
                            this.currentAtribute.slowerForOutrunners = Mathf.Clamp(this.currentAtribute.slowerForOutrunners - SlowingForOutrunnersStep, -3.1f, MaxSlowerForOutrunners);
                        }
                        else
                        {
                            this.currentAtribute.slowerForOutrunners = Mathf.Clamp(this.currentAtribute.slowerForOutrunners + SlowingForOutrunnersStep, -3.1f, MaxSlowerForOutrunners);
                        }
                    }
                    else
                    {
                        this.currentAtribute.slowerForOutrunners = Mathf.Lerp(
                            this.currentAtribute.slowerForOutrunners,
                            0f,
                            0.3f);
                    }

                }
                else
                {
                    // Finish branch; the prize places skip the block below.
                    if (Runners.IndexOf(runnerDetail) < prizePlaces)
                    {
                    }
                    else
                    {
                        
                        // This is reached only from list index 4 on, so at least five runners
                        // exist and all three leader fields are set. A runner that has got closer
                        // to the finish than a leader raises that leader's leaderSpeedUp: Lerp(a +
                        // 0.02, a, 0.8) adds 0.004 per pass.
                        if (myRunner.RemainingDistance < leader.RemainingDistance)
                        {
                            runnersAtributes.TryGetValue(leader, out tempAtribute);
                            tempAtribute.leaderSpeedUp = Mathf.Lerp(
                                        tempAtribute.leaderSpeedUp + SlowerStepForNonLeaders,
                                        tempAtribute.leaderSpeedUp,
                                        SeperationMinGivenVelLerp);
                        }
                        if (myRunner.RemainingDistance < secLeader.RemainingDistance)
                        {
                            runnersAtributes.TryGetValue(secLeader, out tempAtribute);
                            tempAtribute.leaderSpeedUp = Mathf.Lerp(
                                        tempAtribute.leaderSpeedUp + SlowerStepForNonLeaders,
                                        tempAtribute.leaderSpeedUp,
                                        SeperationMinGivenVelLerp);
                        }
                        if (myRunner.RemainingDistance < thirdLeader.RemainingDistance)
                        {
                            runnersAtributes.TryGetValue(thirdLeader, out tempAtribute);
                            tempAtribute.leaderSpeedUp = Mathf.Lerp(
                                        tempAtribute.leaderSpeedUp + SlowerStepForNonLeaders,
                                        tempAtribute.leaderSpeedUp,
                                        SeperationMinGivenVelLerp);
                        }
                    }

                    if (myRunner.RemainingDistance > 1f)
                    {
                        if (this.currentAtribute.nextRunner != null)
                        {

                            // If the runner one place ahead holds a prize place and this runner
                            // has passed it, that runner's SpeedChanger gains 0.004 per pass.
                            if (Runners.IndexOf(runnerDetail) - 1 < prizePlaces && this.currentAtribute.nextRunner.RemainingDistance > myRunner.RemainingDistance)
                            {
                                runnersAtributes.TryGetValue(this.currentAtribute.nextRunner, out tempAtribute);
                                tempAtribute.SpeedChanger = Mathf.Lerp(
                                        tempAtribute.SpeedChanger + SlowerStepForNonLeaders,
                                        tempAtribute.SpeedChanger,
                                        SeperationMinGivenVelLerp);
                            }
                            else
                            {
                                tempAtribute.SpeedChanger = Mathf.Lerp(
                                        tempAtribute.SpeedChanger,
                                        0f,
                                        LerpTimeFix);
                            }
                        }
                        

                        // Separation before the finish for list index 5 on. Within 19 units of the
                        // fence (30-unit probe over all areas), the runner steers by its
                        // neighbours within about 7.07 units plus its desired velocity, and the
                        // blend and rotation settings switch to the separation values. Otherwise a
                        // zero vector makes UpdateVelocity clear GivenVelocity, so Update stops
                        // overriding the agent's velocity.
                        if (Runners.IndexOf(runnerDetail) > MinPlaceToUseSeperation && this.seperateBeforeFinish )
                        {
                            NavMesh.Raycast(myRunner.transform.position,
                            myRunner.transform.position + (myRunner.transform.right * this.currentAtribute.TurningLeft * navMeshRayLenght * MaxNeigborDistSqr),
                            out this.hit,
                            -1);

                            this.DIstanceToFence = this.hit.distance;
                            if (DIstanceToFence < DistanceToFenceToKeepSeperation)
                            {
                                this.fixVector = Vector3.zero;
                                foreach (RunnerController.RunnerDetails details in Runners)
                                {
                                    Runner runner = details.Runner;
                                    if (myRunner != runner)
                                    {
                                        Vector3 distanceBetweenNeighbor = myRunner.transform.position - runner.transform.position;
                                        if (distanceBetweenNeighbor.sqrMagnitude < DistanceToAplySeperationForNeighborSqr)
                                        {
                                            this.fixVector += CalculateNeighborContribution(myRunner, runner);
                                        }
                                    }
                                }

                                // fixVector is cleared before the loop, so only this runner's
                                // neighbours contribute.
                                this.givenVelocity = this.fixVector.normalized + myRunner.RunnerMovingAgent.DesiredVelocity;
                                MinGivenVelLerp = SeperationMinGivenVelLerp;
                                MaxGivenVelocityLerp = SeperationMaxGivenVelocityLerp;
                                RotationSpeed = SeperationRotationSpeed;
                            }
                            else
                            {
                                this.MinGivenVelLerp = WithoutSeperationMinGivenVelLerp;
                                this.MaxGivenVelocityLerp = WithoutSeperationMaxGivenVelocityLerp;
                                this.RotationSpeed = WithoutSeperationRotationSpeed;
                                this.givenVelocity = Vector3.zero;
                            }
                        }
                        else
                        {
                            // Runners that don't use separation hand over a zero vector, with the
                            // same effect.
                            this.givenVelocity = Vector3.zero;
                        }

                        // Place 2 duels with the runner ahead while that runner is nearer the
                        // finish. Target speed is 2.5 × squared gap + 0.05 × remaining distance,
                        // clamped to the other runner's speed plus 0..5, then approached 10%. A
                        // gap of 4 (16 squared) with 200 remaining gives 40 + 10 = 50, clamped to
                        // 23 if the other runs at 18; from 18 the new speed is 18.5.
                        if (this.currentAtribute.place == 2 && currentAtribute.nextRunner.RunnerMovingAgent.RemainingDistance < myRunner.RunnerMovingAgent.RemainingDistance)
                        {
                            this.runnersAtributes.TryGetValue(this.currentAtribute.nextRunner, out this.tempAtribute);

                            float desiredSpeed = Mathf.Clamp(
                                    Vector3.SqrMagnitude(myRunner.transform.position - currentAtribute.nextRunner.transform.position ) * FightDistanceInfluence  + myRunner.RunnerMovingAgent.RemainingDistance * FightRemainingDistanceInfluence,
                                    this.currentAtribute.nextRunner.RunnerMovingAgent.Speed,
                                    this.currentAtribute.nextRunner.RunnerMovingAgent.Speed + FightAditionalSpeedWindow);

                            desiredSpeed = Mathf.Lerp(
                                            myRunner.RunnerMovingAgent.Speed,
                                            desiredSpeed,
                                           FightSpeedLerp );

                            myRunner.RunnerMovingAgent.SetSpeed(desiredSpeed);

                            // Within about 3.87 units and more than 15 from the end, the runner
                            // ahead loses 0.09 of SpeedChanger each pass.
                            if ((currentAtribute.nextRunner.transform.position - myRunner.transform.position).sqrMagnitude < SlowingDistanceSqr)
                            {
                                if (myRunner.RemainingDistance > SlowingDistanceSqr)
                                {
                                    tempAtribute.SpeedChanger = Mathf.Lerp(
                                        tempAtribute.SpeedChanger - SlowingStep,
                                        tempAtribute.SpeedChanger,
                                        FightSpeedLerp);
                                }
                                else
                                {
                                    tempAtribute.SpeedChanger = Mathf.Lerp(
                                        tempAtribute.SpeedChanger + SlowingStepBeforeFinish,
                                        tempAtribute.SpeedChanger,
                                        SmallAmountDistanceMultiplayer);
                                }
                            }
                        }
                        else if (this.currentAtribute.place == 2)
                        {
                            tempAtribute.SpeedChanger = Mathf.Lerp(
                                        tempAtribute.SpeedChanger + SlowingStepBeforeFinish,
                                        tempAtribute.SpeedChanger,
                                        SmallAmountDistanceMultiplayer);
                        }

                        // Within 30 units of the end, every coroutine of this component stops,
                        // including this loop once it reaches its next yield, and finished
                        // switches Update to straight-line running.
                        if (myRunner.RemainingDistance < DistanceToAdmitFinishing)
                        {
                            StopAllCoroutines();
                            this.finished = true;
                        }

                        if (Runners.IndexOf(runnerDetail) < prizePlaces)
                        {
                            // A prize-place runner other than the first that is more than about
                            // 17.3 units from the runner ahead and has passed it adds 0.015 to
                            // slowerForOutrunners on tempAtribute.
                            if (Runners.IndexOf(runnerDetail) != 0 && (currentAtribute.nextRunner.transform.position - myRunner.transform.position).sqrMagnitude > DistanceForLeadersToSPeedUpSQr)
                            {
                                if (currentAtribute.nextRunner.RemainingDistance > myRunner.RemainingDistance)
                                {
                                    this.tempAtribute.slowerForOutrunners += SpeedUpStepForLeaders;
                                }
                            }
                        }
                    }

                    // The mid-race offsets are zeroed on every finish-branch pass, so near the end
                    // UpdateSpeed sums only the rest.
                    this.currentAtribute.CorrectiveSpeed = 0f;
                    this.currentAtribute.fix = 0f;
                    this.currentAtribute.slowerForOutrunners = 0f;
                    this.currentAtribute.distanceBase = 0f;

                    // A random sideways offset of up to 1.5 units is drawn once; the zero check
                    // keeps it from being drawn again.
                    if (currentAtribute.Finishshift == Vector3.zero)
                    {
                        this.currentAtribute.Finishshift = Random.Range(-FinishShiftDistance, FinishShiftDistance) * myRunner.transform.right;
                    }
                }

                // Fetched again so that UpdateVelocity reads this runner's attributes through
                // currentAtribute.
                this.runnersAtributes.TryGetValue(myRunner, out this.currentAtribute);
                this.UpdateVelocity(myRunner);

                // Real time spent on this pass; a pass of 0.2 seconds or longer loops again
                // without yielding. Otherwise runners in a turn wait 0.12 to 0.2 seconds and the
                // others 0.18 to 0.2.
                float deltaTime = Time.realtimeSinceStartup - realtimeSinceStartup;


                if (deltaTime < MaxTimeToWhait)
                {
                    if (this.currentAtribute.InTurn)
                    {
                        yield return new WaitForSeconds(Random.Range(MinTimeToWhait, MaxTimeToWhait));
                    }
                    else
                    {
                        yield return new WaitForSeconds(Random.Range(MinTimeToWhait * NotInTurnTimeRangeMultiplaeyr, MaxTimeToWhait));
                    }
                }
            }

        }


        /// <summary>
        /// Turns the shared givenVelocity into a velocity scaled by the agent's speed, stores it as
        /// GivenVelocity for Update to re-apply and sets it on the agent. It mixes the attributes
        /// fetched for r with currentAtribute, which VelocityFix has just set to the same runner.
        /// </summary>
        private void UpdateVelocity(Runner r)
        {
            HerdNavigator.NavRunnerAtributes atributes;
            this.runnersAtributes.TryGetValue(r, out atributes);

            // A zero vector means no steering: GivenVelocity is cleared, so Update leaves the
            // agent's velocity alone.
            if (givenVelocity == Vector3.zero)
            {
                atributes.GivenVelocity = Vector3.zero;
                return;
            }
            givenVelocity.Normalize();
            
            // Fence polynomial p(D) = -0.01D³ + 0.189D² - 1.253D + 3.1, clamped to ±3 and
            // subtracted along the turn side with 10% weight. D = 0 gives 3, pushing away from the
            // fence; D = 5 gives about 0.31; D = 10 gives about -0.53, which pulls toward the turn
            // side.
            if (atributes.TurningLeft != 0)
            {
                this.givenVelocity = Vector3.Lerp(this.givenVelocity, this.givenVelocity - r.transform.right * atributes.TurningLeft *
                    Mathf.Clamp(-0.01f * DIstanceToFence*DIstanceToFence*DIstanceToFence + 0.189f * DIstanceToFence*DIstanceToFence - 1.253f*DIstanceToFence + MaxSlowerForOutrunners, -3f, 3f) * this.distanceToFencePolinomKoef, 0.1f);
            }
            
            // Blend between 2.5 × the steering direction and the current heading plus velocity
            // direction; the random factor, 0.5 to 0.9 by default, sets how much of the current
            // motion survives.
            Vector3 rVelocity = Vector3.Lerp(
                this.givenVelocity * GivenVelocityNormalizedMultiplayer,
                r.transform.forward + r.RunnerMovingAgent.Velocity.normalized,
                Random.Range(this.MinGivenVelLerp, this.MaxGivenVelocityLerp));

            float velocityAngle = Vector3.Angle(r.transform.forward, rVelocity);

            // Turns sharper than 12° get 6.2 of extra forward weight. With at least 350 units
            // left, and unless the runner is turning or has a turn ahead within 5 of the fence
            // while changes are allowed, it gets another 12.4, or 6.2 plus 6.2 × angle when
            // changes are not allowed. At 20° that is 6.2 + 6.2 + 124, which nearly cancels the
            // turn.
            if (velocityAngle > this.AngleToApplyVelocitySmoothment)
            {
                rVelocity += r.transform.forward * this.SharpVelocitySmoothment;
                if (DIstanceToFence > DistanceToFenceToApllySmoothment || !atributes.TurnAhead || !atributes.AlowedToChangeDirection)
                {
                    if (!currentAtribute.InTurn || !currentAtribute.AlowedToChangeDirection)
                    {
                        if (!(r.RunnerMovingAgent.RemainingDistance < 350f))
                        {
                            rVelocity += r.transform.forward * this.SharpVelocitySmoothment;
                            if (currentAtribute.AlowedToChangeDirection)
                            {
                                rVelocity += r.transform.forward * this.SharpVelocitySmoothment;
                            }
                            else
                            {
                                rVelocity += r.transform.forward * this.SharpVelocitySmoothment * velocityAngle;
                            }
                        }
                    }
                }
            }

            rVelocity.Normalize();

            velocityAngle = Vector3.Angle(r.transform.forward, rVelocity);


            // After normalising, a direction still more than 12° off gets half a unit forward.
            // This sum is scaled by Speed as it stands, so its length is between 0.5 and about
            // 1.49 times Speed.
            if (velocityAngle > this.AngleToApplyVelocitySmoothment)
            {
                rVelocity += r.transform.forward * AditionalSharpMovementFix;
            }


            rVelocity *= r.RunnerMovingAgent.Speed;

            atributes.GivenVelocity = rVelocity;
            r.RunnerMovingAgent.Velocity = rVelocity;
        }

        /// <summary>
        /// Per-frame part of the steering. In the steered phase it refreshes the herd centre,
        /// re-applies each runner's stored GivenVelocity and, once UseSelfRotation is set, turns
        /// each runner toward its velocity. After finished, it points runners within 5 units of the
        /// end straight ahead at their own speed.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!raceWasStarted && raceStarted && !finished)
            {
                GetAveragePosition();
                for (int i = 0; i < Runners.Count; i++)
                {
                    RunnerController.RunnerDetails runnerDetail = Runners[i];
                    Runner runner = runnerDetail.Runner;

                    this.runnersAtributes.TryGetValue(runner, out this.updateAtribute);


                    // Zero means the coroutine chose not to steer this runner, so the agent's
                    // velocity is left as it is.
                    if (this.updateAtribute.GivenVelocity != Vector3.zero)
                    {
                        runner.RunnerMovingAgent.Velocity = this.updateAtribute.GivenVelocity;
                    }

                    if (this.UseSelfRotation)
                    {
                        
                        //Setting target for velocityrotation
                        float velocityAngle = Vector3.Angle(runner.RunnerMovingAgent.Velocity, runner.transform.forward);
                        // Small deviations under 5°, and the last 350 units, look straight along
                        // the velocity. Larger deviations aim at a direction biased forward by
                        // Speed plus the angle: 30° at speed 18 adds 48 forward units.
                        if (velocityAngle < AngleToApllyVelocityRotation || runner.RemainingDistance < 350f)
                        {
                            this.targetRotation = Quaternion.LookRotation(runner.RunnerMovingAgent.Velocity, Vector3.up);
                        }
                        else
                        {
                            this.targetRotation = Quaternion.LookRotation(
                                runner.RunnerMovingAgent.Velocity + runner.transform.forward * runner.RunnerMovingAgent.Speed + runner.transform.forward * velocityAngle,
                                Vector3.up);
                        }

                        // The Slerp factor is deltaTime × RotationSpeed: at 60 fps that is 0.2 per
                        // frame with 12 and about 0.067 with 4.
                        runner.transform.rotation = Quaternion.Slerp(
                            runner.transform.rotation,
                            this.targetRotation,
                            Time.deltaTime * RotationSpeed);
                    }
                }
            }
            else if (finished)
            {
                // Within 5 units of the end, velocity is forced along the heading at the agent's
                // speed.
                for (int i = 0; i < Runners.Count; i++)
                {
                    RunnerController.RunnerDetails runnerDetail = Runners[i];
                    Runner runner = runnerDetail.Runner;
                    if (runner.RunnerMovingAgent.RemainingDistance < 5f)
                    {
                         runner.RunnerMovingAgent.Velocity = runner.transform.forward * runner.RunnerMovingAgent.Speed;
                    }
                }
            }
        }

        /// <summary>
        /// Speed control for one runner. During the start phase the base class decides. After that,
        /// while ratioTime is below 1, the graph speed plus all per-runner offsets is clamped to
        /// MinSpeedClamp..MaxSpeedClamp and then moved halfway from the current speed. At ratioTime
        /// 1 or above the speed is left unchanged.
        /// </summary>
        protected override void UpdateSpeed(float ratioTime, HerdNavigator.NavRunnerAtributes atribute, float finishTime)
        {
            if (!IsInitialized || atribute.myAgent == null)
            {
                return;
            }

            if (raceWasStarted && raceStarted)
            {
                base.UpdateSpeed(ratioTime, atribute, finishTime);
                return;
            }

            if (ratioTime < 1f)
            {
                float curSpeedByGraph = GetCurSpeedFromGraph(
                    ratioTime,
                    atribute.myAgent.RemainingDistance,
                    finishTime,
                    atribute);

                // A graph speed of 17 with offsets summing to 5 gives 22, clamped to 21; from a
                // current 19 the agent is set to 20.
                curSpeedByGraph = Mathf.Clamp(
                    curSpeedByGraph + atribute.randomizerForFinish +
                    atribute.slowerForOutrunners +
                    atribute.leaderSpeedUp +
                    atribute.speedShift +
                    atribute.distanceBase +
                    atribute.SpeedChanger +
                    atribute.SlowerForLeaders +
                    atribute.CorrectiveSpeed +
                    atribute.fix,
                    this.MinSpeedClamp,
                    this.MaxSpeedClamp);
                if (curSpeedByGraph > atribute.myAgent.Speed)
                {
                    curSpeedByGraph = Mathf.Lerp(atribute.myAgent.Speed, curSpeedByGraph, LerpWithPreviousSpeed);
                }
                else
                {
                    curSpeedByGraph = Mathf.Lerp(atribute.myAgent.Speed, curSpeedByGraph, LerpWithPreviousSpeed);
                }

                atribute.myAgent.SetSpeed(curSpeedByGraph);
                return;
            }

        }
    }
}
