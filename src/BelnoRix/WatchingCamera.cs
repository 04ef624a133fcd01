/*
 * Controls one race camera rig made of a child Camera, trigger colliders and an optional
 * CameraMover. The power mode drives the rig. In Standby the colliders are enabled, so a runner
 * passing through raises Triggered. In On the camera and mover are active and LateUpdate aims and
 * zooms every frame. Show stores the runners and switches to On. SelectPointToLookAt chooses the
 * aim point by follow type and caches the chosen transforms until the next power change.
 * PowerModeChanged reports every transition after Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public class WatchingCamera : strange.extensions.mediation.impl.View
    {
        /// <summary>
        /// Raised from OnTriggerEnter when a CameraTarget moves toward the camera or along the hit
        /// collider's forward axis.
        /// </summary>
        public event Action<WatchingCamera> Triggered;
        /// <summary>
        /// Arguments are the camera, the previous mode and the new mode. Awake's initial Standby is
        /// not reported, because initialized is still false at that point.
        /// </summary>
        public event Action<WatchingCamera, PowerMode, PowerMode> PowerModeChanged;

        public enum PowerMode
        {
            On, Standby, Off
        }

        /// <summary>
        /// First, Specified and Winner aim at one runner, Leaders averages up to
        /// leadersToFollowCount front runners, and Herd averages every runner passed to Show.
        /// </summary>
        public enum TargetToFollow
        {
            Herd,
            Leaders,
            First,
            Specified,
            Winner,
        }

        [SerializeField]
        private TargetToFollow followType = TargetToFollow.Herd;
        [SerializeField]
        private bool updateLeaders = false;
        /// <summary>
        /// Zero disables distance-based zoom, and the FOV then eases back toward its initial value.
        /// </summary>
        [SerializeField]
        private float fovFactor = 0f;
        [SerializeField]
        private float fovMin = 5.0f;
        [SerializeField]
        private float fovMax = 70.0f;
        /// <summary>
        /// Multiplies deltaTime in the FOV lerp. With 3 at 60 fps, each frame closes about 5% of
        /// the gap.
        /// </summary>
        [SerializeField]
        private float fovDamping = 3f;
        [SerializeField]
        protected float rotationDamping = 3.0f;
        [SerializeField]
        private float shiftCameraUp = 0f;
        /// <summary>
        /// Starts the mover on switching On, but only after the race starts or when
        /// canMoveBeforeStart is set.
        /// </summary>
        [SerializeField]
        private bool autoStartMoving = true;
        [SerializeField]
        private bool canMoveBeforeStart = false;
        /// <summary>
        /// Selects the trigger test: collider forward axis when set, direction toward the camera
        /// otherwise.
        /// </summary>
        [SerializeField]
        private bool directional = false;
        /// <summary>
        /// Skips the collider requirement in Awake and makes aiming use rotationDamping.
        /// </summary>
        [SerializeField]
        private bool test = false;

        private List<Collider> triggerColliders = new List<Collider>();

        protected Camera cam = null;
        protected Vector3 pointToLookAt = Vector3.zero;
        private Vector3 camLookShift = Vector3.zero;
        private CameraMover cameraMover = null;
        /// <summary>
        /// Starts Off; Awake moves it to Standby.
        /// </summary>
        private PowerMode powerMode = PowerMode.Off;
        /// <summary>
        /// The target FOV that UpdateView eases toward; it changes only while following with a
        /// positive fovFactor.
        /// </summary>
        private float cameraFov = 0.0f;
        private float initialFov = 0.0f;
        private Vector3 shiftUpVector;

        protected List<Runner> runners = null;
        // Update targetRunnerTransforms every N seconds (if updateLeaders = true)
        private float leadersUpdateInterval = 0.3f;
        private float lastLeadersUpdateTime = 0f;
        /// <summary>
        /// When false, the aim point stays frozen and UpdateView drifts toward it slowly.
        /// </summary>
        private bool following = true;
        private int leadersToFollowCount = 3;
        /// <summary>
        /// The smoothed point the camera actually looks at, trailing pointToLookAt.
        /// </summary>
        protected Vector3 lastPointLookAt = Vector3.zero;

        private bool initialized = false;
        private bool raceStarted = false;

        /// <summary>
        /// Filled by Show with every runner's LookingTarget and used by Herd.
        /// </summary>
        protected List<Transform> runnerTransforms = new List<Transform>();
        /// <summary>
        /// Cached targets for First, Specified, Winner and Leaders. ChangePowerMode clears them, so
        /// they are chosen again on each Show.
        /// </summary>
        protected List<Transform> targetRunnerTransforms = new List<Transform>();

        public Camera Camera { get { return cam; } }
        public System.Collections.Generic.ICollection<Collider> Colliders { get { return triggerColliders; } }
        public TargetToFollow FollowType { get { return followType; } set { followType = value; } }
        public bool AutoStartMoving { get { return autoStartMoving; } set { autoStartMoving = value; } }
        public bool CanMoveBeforeStart { get { return canMoveBeforeStart; } }
        /// <summary>
        /// Reads and writes cam.enabled, and reads false when there is no camera.
        /// </summary>
        public bool ShowPicture { get { return (cam != null) ? cam.enabled : false; } set { if (cam != null) { cam.enabled = value; } } }

        protected override void Awake()
        {
            base.Awake();

            // Includes inactive children, because the camera's GameObject is deactivated whenever
            // the rig is not On. Check requires exactly one camera.
            var cams = GetComponentsInChildren<Camera>(true).ToList();
            cam = cams.FirstOrDefault();
            if (this.Check("camera", (cams.Count() == 1) && (cam != null)))
            {
                // The starting FOV is the base that CalculateFov shrinks from.
                this.cameraFov = this.initialFov = cam.fieldOfView;
            }

            triggerColliders.AddRange(GetComponentsInChildren<Collider>());
            this.Check("triggerColliders", test || ((triggerColliders.Count > 0) && (triggerColliders.All(c => c != null))));

            var movers = GetComponentsInChildren<CameraMover>().ToList();
            this.cameraMover = movers.FirstOrDefault();
            this.Check("cameraMover", (movers.Count <= 1));

            // Runs before initialized is set, so this first transition raises no PowerModeChanged.
            Standby();

            shiftUpVector = new Vector3(0f, shiftCameraUp, 0f);
            initialized = true;
        }

        protected void OnTriggerEnter(Collider runnerCollider)
        {
            if (runnerCollider == null)
            {
                return;
            }

            // Only colliders carrying a CameraTarget count. Because colliders are enabled only in
            // Standby, only waiting cameras can trigger.
            CameraTarget camTarget = runnerCollider.gameObject.GetComponent<CameraTarget>();
            if (camTarget != null)
            {
                if (directional)
                {
                    var triggeredCollider = FindTriggeredCollider(runnerCollider);
                    // Example: velocity (0,0,5) against forward (0,0,1) gives 5, so the camera
                    // triggers; velocity (0,0,-5) does not.
                    bool inDirection = Vector3.Dot(camTarget.Velocity, triggeredCollider.transform.forward) >= 0;
                    if (inDirection)
                    {
                        Triggered.SendEvent(this);
                    }
                }
                else
                {
                    // Points from the runner to the camera. A non-negative dot with the velocity
                    // means the runner is approaching or passing sideways.
                    Vector3 perpendicular = (Camera.transform.position - runnerCollider.transform.position);
                    float dot = Vector3.Dot(camTarget.Velocity, perpendicular);
                    if (dot >= 0.0f)
                    {
                        Triggered.SendEvent(this);
                    }
                }
            }
        }

        private Collider FindTriggeredCollider(Collider runnerCollider)
        {
            // Returns the collider whose centre is nearest the runner, compared by squared
            // distance. It returns null only when there are no colliders.
            Collider triggered = null;
            float dist = float.MaxValue;
            foreach (var col in this.Colliders)
            {
                var magn = Vector3.SqrMagnitude(col.transform.position - runnerCollider.transform.position);
                if (magn < dist)
                {
                    triggered = col;
                    dist = magn;
                }
            }
            return triggered;
        }

        protected void LateUpdate()
        {
            UpdateView();
        }

        public void Show(List<Runner> runnersToShow, bool showPicture = true)
        {
            if (runnersToShow == null)
            {
                Debug.LogWarning("WatchingCamera.Show() : runnersToShow = null");
                return;
            }

            // Keeps the caller's list itself rather than a copy, so SelectPointToLookAt sees later
            // changes to it.
            runners = runnersToShow;
            runnerTransforms.Clear();
            for (int i = 0; i < runners.Count; ++i)
            {
                runnerTransforms.Add(runners[i].LookingTarget);
            }

            // Sets cam.enabled before ChangePowerMode, which keeps it only if the mode is On.
            ShowPicture = showPicture;
            ChangePowerMode(PowerMode.On);
            // ChangePowerMode has just cleared the target cache, so ResetLook picks fresh targets
            // and snaps to them.
            ResetLook();
        }

        public void OnRaceStarted()
        {
            raceStarted = true;
        }

        public void Standby()
        {
            ChangePowerMode(PowerMode.Standby);
        }

        public void Off()
        {
            ChangePowerMode(PowerMode.Off);
        }

        public void ResetLook()
        {
            // Snaps the view with no smoothing, and sets the FOV directly rather than easing it.
            pointToLookAt = SelectPointToLookAt();
            lastPointLookAt = pointToLookAt;
            cam.transform.LookAt(lastPointLookAt);
            if (fovFactor > 0f)
            {
                cam.fieldOfView = CalculateFov(initialFov, fovFactor, Vector3.Distance(cam.transform.position, pointToLookAt));
            }
        }

        public virtual void StartFollowing()
        {
            following = true;
        }

        public virtual void StopFollowing()
        {
            following = false;
        }

        public void StartMoving()
        {
            if (cameraMover != null)
            {
                cameraMover.StartMoving();
            }
        }

        /// <summary>
        /// Runs from LateUpdate only while On. It steps the mover, picks a new aim point while
        /// following, eases lastPointLookAt toward it, then eases the FOV.
        /// </summary>
        protected virtual void UpdateView()
        {
            if (this.powerMode != PowerMode.On)
            {
                return;
            }

            if (cameraMover != null)
            {
                // The mover is updated manually to stay in sync with the LookAt below
                cameraMover.ManualUpdate();
            }

            if (following)
            {
                this.pointToLookAt = SelectPointToLookAt() + shiftUpVector;
            }

            // Vector3.Lerp clamps t to the range 0 to 1. The test mode uses rotationDamping. When
            // not following, it closes about deltaTime of the gap per frame. With updateLeaders,
            // 100 times deltaTime reaches 1 at any frame longer than 0.01 s, so the view snaps.
            // Otherwise it snaps directly.
            if (test)
            {
                lastPointLookAt = Vector3.Lerp(lastPointLookAt, this.pointToLookAt, Time.deltaTime * rotationDamping);
            }
            else if (!following)
            {
                lastPointLookAt = Vector3.Lerp(lastPointLookAt, this.pointToLookAt, Time.deltaTime);
            }
            else
            {
                if (updateLeaders)
                {
                    lastPointLookAt = Vector3.Lerp(lastPointLookAt, this.pointToLookAt, Time.deltaTime * 100.0f);
                }
                else
                {
                    lastPointLookAt = this.pointToLookAt;
                }
            }

            cam.transform.LookAt(lastPointLookAt);

            if (fovFactor > 0.0f)
            {
                if (following)
                {
                    this.cameraFov = CalculateFov(initialFov, fovFactor, Vector3.Distance(cam.transform.position, this.pointToLookAt));
                }
            }

            // Runs even when not following, so the FOV keeps settling on the last cameraFov.
            this.cam.fieldOfView = Mathf.Lerp(this.cam.fieldOfView, this.cameraFov, fovDamping * Time.deltaTime);
        }

        private bool Triggerable
        {
            // Reads true only if there is at least one collider and every collider is enabled. The
            // setter skips null entries.
            get { return (Colliders.Any() && (Colliders.All(c => c.enabled))); }
            set { foreach (var c in Colliders) { if (c != null) { c.enabled = value; } } }
        }

        private void ChangePowerMode(PowerMode newPowerMode)
        {
            if (cam != null)
            {
                // The camera object is active only in On. Its picture needs both the current
                // ShowPicture value and On.
                cam.gameObject.SetActive(newPowerMode == PowerMode.On);
                cam.enabled = ShowPicture && (newPowerMode == PowerMode.On);
            }
            // Colliders are enabled only in Standby, so live and switched-off cameras never
            // trigger.
            Triggerable = (newPowerMode == PowerMode.Standby);

            // Clearing the cache forces target reselection the next time the camera is shown.
            targetRunnerTransforms.Clear();

            if (cameraMover != null)
            {
                cameraMover.gameObject.SetActive(newPowerMode == PowerMode.On);
                if (autoStartMoving && (newPowerMode == PowerMode.On))
                {
                    if (raceStarted || canMoveBeforeStart)
                    {
                        cameraMover.StartMoving();
                    }
                }
            }

            // The new mode is stored before the event, so handlers already see it.
            var prevMode = powerMode;
            powerMode = newPowerMode;
            if (initialized)
            {
                PowerModeChanged.SendEvent(this, prevMode, powerMode);
            }
        }

        private float CalculateFov(float initialFov, float fovFactor, float distance)
        {
            // Example: initialFov 60, fovFactor 2 and distance 100 give 60 - 2*10 = 40. Distance
            // 1600 gives -20, which is clamped to fovMin 5. A distance of 0 or less logs a warning
            // and keeps initialFov.
            if (distance > 0)
            {
                float newFov = initialFov - fovFactor * Mathf.Sqrt(distance);
                return Mathf.Clamp(newFov, fovMin, fovMax);
            }

            Debug.LogWarningFormat("Cannot calculate fov for camera {0} : distance = {1}", gameObject.name, distance);
            return initialFov;
        }

        private Vector3 ShiftPoint(Vector3 position, Vector3 direction, Vector3 shift)
        {
            // Moves along the normalized direction by shift.z and straight up by shift.y. Callers
            // pass the negative forward, so a positive z places the point behind the target.
            return position + direction.normalized * shift.z + Vector3.up * shift.y;
        }

        private Vector3 ShiftPoint(Vector3 position, Vector3 direction, float shift_y, float shift_z)
        {
            // Same as the overload above, with separate components. Specified passes half the z
            // shift.
            return position + direction.normalized * shift_z + Vector3.up * shift_y;
        }

        private Vector3 SelectPointToLookAt()
        {
            // With no runners the camera aims at the world origin.
            if (runners == null || runners.Count <= 0)
            {
                return Vector3.zero;
            }

            Vector3 point;
            if (followType == TargetToFollow.Specified)
            {
                // Picks the runner with the smallest RemainingDistance once and keeps that runner
                // until the next power change.
                if (targetRunnerTransforms.Count == 0)
                {
                    var firstRunner = runners.OrderBy(r => r.RemainingDistance).First();
                    var target = firstRunner.LookingTarget;
                    targetRunnerTransforms.Add(target);
                }

                var specRunnerTransform = targetRunnerTransforms.First();
                point = ShiftPoint(
                    specRunnerTransform.position,
                    -specRunnerTransform.TransformDirection(Vector3.forward),
                    camLookShift.y,
                    camLookShift.z / 2);
            }
            else if (followType == TargetToFollow.First)
            {
                // Reselects when the cache is empty, or with updateLeaders once more than
                // leadersUpdateInterval has passed. Example: at 0.3 s the refresh happens when the
                // gap exceeds 0.3 s.
                if ((targetRunnerTransforms.Count == 0)
                    ||
                    (updateLeaders &&
                    ((Time.timeSinceLevelLoad - lastLeadersUpdateTime) > leadersUpdateInterval)))
                {
                    var firstRunner = runners.OrderBy(r => r.RemainingDistance).First();
                    var target = firstRunner.LookingTarget;
                    // Targets are replaced, so First() returns the current first runner.
                    targetRunnerTransforms.Clear();
                    targetRunnerTransforms.Add(target);
                    lastLeadersUpdateTime = Time.timeSinceLevelLoad;
                }

                var firstRunnerTransform = targetRunnerTransforms.First();
                point = ShiftPoint(
                    firstRunnerTransform.position,
                    -firstRunnerTransform.TransformDirection(Vector3.forward),
                    camLookShift);
            }
            else if (followType == TargetToFollow.Winner)
            {
                // Picks the smallest FinishTime once. Unlike First and Leaders, the choice is
                // never refreshed while shown.
                if (targetRunnerTransforms.Count == 0)
                {
                    var winner = runners.OrderBy(r => r.FinishTime).First();
                    var target = winner.LookingTarget;
                    targetRunnerTransforms.Add(target);
                }

                var winnerRunnerTransform = targetRunnerTransforms.First();
                point = ShiftPoint(
                    winnerRunnerTransform.position,
                    -winnerRunnerTransform.TransformDirection(Vector3.forward),
                    camLookShift);
            }
            else if (followType == TargetToFollow.Leaders)
            {
                if ((targetRunnerTransforms.Count == 0)
                    ||
                    (updateLeaders &&
                    ((Time.timeSinceLevelLoad - lastLeadersUpdateTime) > leadersUpdateInterval)))
                {
                    // Takes up to three runners with the smallest RemainingDistance, fewer if
                    // fewer runners exist.
                    var leaders = runners.OrderBy(r => r.RemainingDistance).Take(leadersToFollowCount).Select(r => r.LookingTarget);
                    // Refreshing replaces the list, so averages include only the current leaders.
                    targetRunnerTransforms.Clear();
                    targetRunnerTransforms.AddRange(leaders);
                    lastLeadersUpdateTime = Time.timeSinceLevelLoad;
                }

                Vector3 leadersPosition;
                Vector3 leadersDirection;
                GameObjectHelper.GetAvgPositionDirection(targetRunnerTransforms, out leadersPosition, out leadersDirection);
                // The averaged position and direction are shifted the same way as the
                // single-runner cases.
                point = ShiftPoint(leadersPosition, -leadersDirection, camLookShift);
            }
            else if (followType == TargetToFollow.Herd)
            {
                Vector3 averagePosition;
                Vector3 avgDirection;
                // Uses every transform captured in Show, so nothing needs reselecting here.
                GameObjectHelper.GetAvgPositionDirection(runnerTransforms, out averagePosition, out avgDirection);
                point = ShiftPoint(averagePosition, -avgDirection, camLookShift);
            }
            else
            {
                // Reached only for a value that is not one of the five named members.
                point = GameObjectHelper.GetAveragePosition(runners.Select(r => r.LookingTarget));
            }

            return point;
        }
    }
}
