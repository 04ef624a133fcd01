/*
 * Runs the preface cameras while runners are being set up. Start passes the controller's runners
 * to the base class. It turns the preface on when the controller is initialized, now or later, and
 * off once the runners are ready. Each TurnOn waits a fixed delay, then switches once to a random
 * camera not used before, showing all runners.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
    public class StartingCarCameraController : PrefaceCameraController
    {
        [SerializeField]
        private float camSwitchDelay = 10f;

        [Inject]
        public RunnerController RunnerController { get; set; }

        protected override void Start()
        {
            base.Start();

            if (RunnerController != null)
            {
                Initialize(RunnerController.Runners);
                // Handles an already initialized controller at once; the Initialized subscription
                // covers a later initialization.
                if (RunnerController.IsInitialized)
                {
                    TurnOn();
                }
                RunnerController.Initialized += TurnOn;
                // The preface ends when the runners are ready, which is also when the race cameras
                // start showing.
                RunnerController.RunnersReady += TurnOff;
            }
        }

        protected override void OnDestroy()
        {
            if (RunnerController != null)
            {
                RunnerController.Initialized -= TurnOn;
                RunnerController.RunnersReady -= TurnOff;
            }
        }

        public override void TurnOn()
        {
            base.TurnOn();
            // Every TurnOn starts its own coroutine, so each Initialized event can schedule
            // another switch.
            StartCoroutine(DelayedSwitchCamera(camSwitchDelay));
        }

        private IEnumerator DelayedSwitchCamera(float delay)
        {
            yield return new WaitForSeconds(delay);

            // Unlike the filter used at the stalls, this one does not drop null entries; the null
            // check below handles a null pick.
            var unusedCameras = cameras.Where(c => !this.usedCameras.Contains(c)).ToList();
            if (unusedCameras.Any())
            {
                TurnOff();
                var runnersList = new System.Collections.Generic.List<Runner>();
                runnersList.Add(runners.FirstOrDefault());
                var unusedCamera = unusedCameras.ElementAtOrDefault(UnityEngine.Random.Range(0, unusedCameras.Count()));
                if (unusedCamera != null)
                {
                    // Shows the whole runners list rather than the single runner gathered above.
                    unusedCamera.Show(runners);
                    this.usedCameras.Add(unusedCamera);
                }
            }
        }
    }
}
