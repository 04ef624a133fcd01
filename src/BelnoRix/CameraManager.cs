/*
 * Connects race events and runner selection to the camera controllers. Start subscribes to
 * RunnerController's Initialized and RunnersReady events and to the selected and deselected
 * signals, and OnDestroy removes the same handlers. On initialization the preface camera turns on.
 * When runners are ready, the preface camera turns off and the race camera starts showing.
 * Selecting a runner pushes the race camera into Background mode and moves the first-person camera
 * to that runner; deselecting turns that camera off and restores Normal mode.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Additions;
using strange.extensions.mediation.impl;
using CameraControllerMode = BelnoRix.CameraController.Mode;

namespace BelnoRix
{
	public class CameraManager : View 
	{
		[Inject] public RaceCameraController RaceCameraController { get; set; }
		[Inject] public FirstPersonCameraController FpCameraController { get; set; }
		[Inject] public PrefaceCameraController PrefaceCameraController { get; set; }
		[Inject] public RunnerController RunnerController { get; set; }
		[Inject] public RunnerSelectedSignal RunnerSelectedSignal { get; set; }
		[Inject] public RunnerDeselectedSignal RunnerDeselectedSignal { get; set; }
		
		/// <summary> Currently active runner with 3D preview camera </summary>
        private Runner currentRunner;


        protected override void Start()
		{
			base.Start ();
            
            // The RunnerController events are subscribed only when the controller was injected,
            // but the signal listeners below are added either way.
            if(this.Check("RunnerController", RunnerController != null, LogType.Warning))
            {
                RunnerController.Initialized += OnRcInitialized;
                RunnerController.RunnersReady += OnRunnersReady;
            }
            RunnerSelectedSignal.AddListener(OnRunnerSelected);
			RunnerDeselectedSignal.AddListener(OnRunnerDeselected);
        }

        protected override void OnDestroy()
        {
			// The same null guard as in Start, so handlers are removed only from a controller that
			// exists.
			if(RunnerController != null)
			{
                RunnerController.Initialized -= OnRcInitialized;
                RunnerController.RunnersReady -= OnRunnersReady;
            }
            
			RunnerSelectedSignal.RemoveListener(OnRunnerSelected);
			RunnerDeselectedSignal.RemoveListener(OnRunnerDeselected);
			base.OnDestroy();
        }


        private void OnRcInitialized()
        {
            PrefaceCameraController.TurnOn();
        }

		private void OnRunnersReady()
        {
            PrefaceCameraController.TurnOff();
            RaceCameraController.StartToShow();
        }


        private void OnRunnerSelected(Runner runner)
        {
			RaceCameraController.WorkingMode = CameraControllerMode.Background;

            // Only one first-person camera is active through this path: the previous runner's
            // camera is turned off before the new runner is stored. Selecting the same runner
            // again turns its camera off and then on.
            if(currentRunner != null)
			{
				currentRunner.DeactivateFirstPersonCamera();
            }

            currentRunner = runner;
            currentRunner.ActivateFirstPersonCamera();
        }

        private void OnRunnerDeselected()
		{
            if(currentRunner != null )
            {
                currentRunner.DeactivateFirstPersonCamera();
            }
			// Normal mode is restored even when no runner was selected.
			RaceCameraController.WorkingMode = CameraControllerMode.Normal;
        }
	}
}
