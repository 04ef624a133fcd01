/*
 * Gives the selected runner a first-person camera and keeps the race camera in Background mode
 * while that view is shown. A new selection turns off the previous runner's camera before
 * activating the new one. Deselection turns it off and restores Normal mode. RunnerController's
 * FinishSoon event is handled as a deselection, so the view returns to the race camera near the
 * finish.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using strange.extensions.mediation.impl;

namespace BelnoRix
{
	/// Controls switch of cameras for runners
	public class FirstPersonCameraController : View 
    {
        [Inject] 
        public CameraController RaceCameraController { get; set; }

        [Inject]
        public RunnerSelectedSignal RunnerSelectedSignal { get;set; }

        [Inject]
        public RunnerDeselectedSignal RunnerDeselectedSignal { get;set; }
        
        [Inject]
        public RunnerController RunnerController { get; set; }

        /// <summary> Currently active runner with 3D preview camera </summary>
        private Runner currentRunner;


		protected override void Start()
		{
            base.Start();
            
			RunnerSelectedSignal.AddListener(OnRunnerSelected);
			RunnerDeselectedSignal.AddListener(OnRunnerDeselected);

			RunnerController.FinishSoon += OnFinishSoon;
        }

		protected override void OnDestroy()
		{
			RunnerSelectedSignal.RemoveListener(OnRunnerSelected);
			RunnerDeselectedSignal.RemoveListener(OnRunnerDeselected);
			base.OnDestroy();
        }

		
		private void OnRunnerSelected(Runner runner)
        {
            RaceCameraController.WorkingMode = CameraController.Mode.Background;

            // The previous runner's camera is turned off first so that only one first-person
            // camera stays on through this path.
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
			RaceCameraController.WorkingMode = CameraController.Mode.Normal;
        }

		
		/// <summary>
		/// Near the finish, the view goes back to the race camera in the same way as a deselection.
		/// </summary>
		private void OnFinishSoon()
        {
			OnRunnerDeselected();
        }
	}
}
