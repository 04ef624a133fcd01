/*
 * Runs the preface cameras at the starting stalls. Initialize passes the runners to the base class
 * and mirrors the cameras when the stalls face the other side. Each TurnOn schedules one switch
 * after a random delay to a camera not used before, showing a single runner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix
{
    public class StallsCameraController : PrefaceCameraController
    {
        [SerializeField]
        private float minCamSwitchTime = 4.0f;
        [SerializeField]
        private float maxCameraSwitchTime = 10.0f;

        public void Initialize(Stalls stalls, List<Runner> runners, Vector3 stallsSideDirection)
        {
            base.Initialize(runners);
            var stallsDirection = stalls.transform.TransformDirection(Vector3.right);
            // A negative dot means the stalls' local right axis points against the given side.
            // Example: (1,0,0) against (-1,0,0) gives -1, so the cameras are flipped.
            bool same = Vector3.Dot(stallsDirection, stallsSideDirection) < 0 ? true : false;
            if (same)
            {
                FlipCameras();
            }
        }

        public override void TurnOn()
        {
            base.TurnOn();
            // The float overload of Random.Range picks a delay between the min and max switch
            // times.
            StartCoroutine(DelayedSwitchCamera(UnityEngine.Random.Range(minCamSwitchTime, maxCameraSwitchTime)));
        }

        private IEnumerator DelayedSwitchCamera(float delay)
        {
            yield return new WaitForSeconds(delay);

            // Skips null entries and any camera recorded in usedCameras, so each camera is
            // switched to at most once.
            var unusedCameras = cameras.Where(c => (c != null) && (!this.usedCameras.Contains(c))).ToList();
            if (unusedCameras.Any())
            {
                TurnOff();
                var runnersList = new List<Runner>();
                if (runners != null)
                {
                    // Picks the runner with the largest RemainingDistance.
                    runnersList.Add(runners.OrderByDescending(r => r.RemainingDistance).FirstOrDefault());
                }
                // The integer Random.Range excludes its upper bound, so the index always falls
                // inside the list.
                var unusedCamera = unusedCameras.ElementAtOrDefault(UnityEngine.Random.Range(0, unusedCameras.Count()));
                unusedCamera.Show(runnersList);
                this.usedCameras.Add(unusedCamera);
            }
        }
    }
}
