/*
 * Decides which child WatchingCamera is live during a race. Start collects the child cameras,
 * subscribes to each camera's Triggered event and to RunnerController events. It then routes every
 * switch through ActivateCamera, which puts the old camera on standby and calls Show on the new
 * one. Before StartToShow runs, a triggered camera is only recorded as current; StartToShow then
 * shows it. After the first runner finishes, triggers are ignored until a replay resets following.
 * The first camera ever shown is forced to follow the herd until it first drops from On to
 * Standby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using strange.extensions.mediation.impl;
using CameraControllerMode = BelnoRix.CameraController.Mode;

namespace BelnoRix
{
    public class RaceCameraController : View
    {
        /// <summary>
        /// Raised through EventSender each time a camera is actually shown. It starts as an empty
        /// lambda, so sending with no subscribers does nothing.
        /// </summary>
        public static System.Action<WatchingCamera> CameraChanged = (wc) => { };

        [Inject]
        public RunnerController RunnerController { get; set; }
        [Inject]
        public RaceController RaceController { get; set; }

        private WatchingCamera firstCamera = null;
        /// <summary>
        /// Holds the first camera's own follow type while it is forced to Herd, so
        /// RestoreFirstCamera can put it back.
        /// </summary>
        private WatchingCamera.TargetToFollow firstCameraFollowType = WatchingCamera.TargetToFollow.Leaders;

        private WatchingCamera currentCamera = null;

        private List<WatchingCamera> cameras = new List<WatchingCamera>();
        private List<CameraSwitch> cameraSwitches = new List<CameraSwitch>();
        /// <summary>
        /// Until this is set, ActivateCamera only records the camera as current and shows nothing.
        /// </summary>
        private bool startedToShow = false;

        private bool following = true;

        /// <summary>
        /// Blocks trigger-driven switches between the first finish and a replay reset.
        /// </summary>
        private bool isFirstRunnerFinished = false;

        private CameraControllerMode workingMode;

        /// <summary>
        /// Only Normal mode shows a picture. ActivateCamera applies the same test to each newly
        /// shown camera, and this setter applies it to the camera already live.
        /// </summary>
        public CameraControllerMode WorkingMode
        {
            get { return this.workingMode; }
            set
            {
                workingMode = value;
                if (currentCamera != null)
                {
                    currentCamera.ShowPicture = (workingMode == CameraControllerMode.Normal);
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            // Check's result gates the subscriptions, so a missing controller leaves none
            // attached.
            if (this.Check("RunnerController", RunnerController != null))
            {
                RunnerController.RunnersReady += StartToShow;
                RunnerController.FirstRunnerFinished += OnFirstRunnerFinished;
                RunnerController.ReplayStarted += ResetCurrentCamera;
            }

            this.Check("RaceController", RaceController != null);

            // Cameras are gathered once here; only these cameras can trigger a switch.
            cameras = GetComponentsInChildren<WatchingCamera>().ToList();
            this.Check("cameras", cameras.Count > 0 && cameras.All(c => c != null));

            foreach (var cam in cameras)
            {
                cam.Triggered += OnCameraTriggered;
                // Each camera learns when the race starts, which lets its mover start when it is
                // next turned On.
                RunnerController.RaceStarted += cam.OnRaceStarted;
            }

            // Only enabled switches are considered. One is switched on when its StartPoint equals
            // the race's start point and that point is not null.
            cameraSwitches = GetComponentsInChildren<CameraSwitch>().Where(c => c.enabled).ToList();
            if (RaceController != null)
            {
                foreach (var cs in cameraSwitches)
                {
                    if ((RaceController.StartPoint == cs.StartPoint) && (RaceController.StartPoint != null))
                    {
                        cs.SwitchOn();
                    }
                }
            }

            // Covers runners that were ready before this subscribed; otherwise the RunnersReady
            // event calls StartToShow later.
            if (RunnerController != null && RunnerController.AreRunnersReady)
            {
                StartToShow();
            }
        }

        protected override void OnDestroy()
        {
            if (RunnerController != null)
            {
                RunnerController.RunnersReady -= StartToShow;
                RunnerController.FirstRunnerFinished -= OnFirstRunnerFinished;
                RunnerController.ReplayStarted -= ResetCurrentCamera;
            }

            base.OnDestroy();
        }

        public void StartToShow()
        {
            startedToShow = true;
            // If no camera has triggered yet, currentCamera is null and ActivateCamera does
            // nothing.
            ActivateCamera(currentCamera);
        }

        private void OnFirstRunnerFinished()
        {
            if (currentCamera != null)
            {
                currentCamera.StopFollowing();
            }
            following = false;
            isFirstRunnerFinished = true;
        }

        private void ResetCurrentCamera()
        {
            if (currentCamera != null)
            {
                currentCamera.ResetLook();
                currentCamera.StartFollowing();
            }
            following = true;
            isFirstRunnerFinished = false;
        }

        private void OnCameraTriggered(WatchingCamera triggeredCamera)
        {
            // Ignores null, a repeat trigger from the live camera, and any trigger after the first
            // runner finishes.
            if ((triggeredCamera != null) && (triggeredCamera != currentCamera) && (!isFirstRunnerFinished))
            {
                ActivateCamera(triggeredCamera);
            }
        }

        private void ActivateCamera(WatchingCamera triggeredCamera)
        {
            // Example: before RunnersReady, camera A triggers and becomes current without being
            // shown. StartToShow then shows A, and A becomes firstCamera. A later trigger from B
            // puts A on standby and shows B.
            if (following && triggeredCamera != null && RunnerController != null)
            {
                if (startedToShow)
                {
                    // Runs once, on the first camera that is actually shown.
                    if (firstCamera == null)
                    {
                        firstCamera = triggeredCamera;
                        firstCameraFollowType = firstCamera.FollowType;
                        firstCamera.FollowType = WatchingCamera.TargetToFollow.Herd;

                        if (!firstCamera.CanMoveBeforeStart)
                        {
                            // A camera that may not move before the start gets StartMoving when
                            // the race starts.
                            RunnerController.RaceStarted += firstCamera.StartMoving;
                        }
                        firstCamera.PowerModeChanged += RestoreFirstCamera;
                    }

                    if (currentCamera != null)
                    {
                        // Standby re-enables the old camera's trigger colliders, so it can be
                        // chosen again later.
                        currentCamera.Standby();
                    }
                    triggeredCamera.Show(RunnerController.Runners, WorkingMode == CameraControllerMode.Normal);
                    EventSender.SendEvent(CameraChanged, triggeredCamera);
                }
                // Recorded even before showing starts, so StartToShow shows this camera.
                currentCamera = triggeredCamera;
            }
        }

        private void RestoreFirstCamera(WatchingCamera wcamera, WatchingCamera.PowerMode prevMode, WatchingCamera.PowerMode newMode)
        {
            // Acts only on the On-to-Standby transition, which happens when another camera takes
            // over. It then unsubscribes itself, so the restore runs once.
            if (prevMode == WatchingCamera.PowerMode.On && newMode == WatchingCamera.PowerMode.Standby)
            {
                firstCamera.FollowType = firstCameraFollowType;
                RunnerController.RaceStarted -= firstCamera.StartMoving;
                firstCamera.PowerModeChanged -= RestoreFirstCamera;
            }
        }
    }
}
