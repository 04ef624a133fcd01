/*
 * Extends StageStalls with a stalls camera. After the base class sets up the stalls, the camera
 * controller is initialised with these stalls, the runners and the start point's side direction.
 * TurnCameraOn and TurnCameraOff switch the camera when a controller is present.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{ 
    public class HorseStalls : StageStalls
    {
        [SerializeField]
        private StallsCameraController stallsCameraController;

        protected override void Awake()
        {
            base.Awake();
            this.Check("stallcaCameraController", stallsCameraController != null, LogType.Warning);
        }

        public void TurnCameraOn()
        {
            if (stallsCameraController != null)
            {
                stallsCameraController.TurnOn();
            }
        }

        public void TurnCameraOff()
        {
            if (stallsCameraController != null)
            {
                stallsCameraController.TurnOff();
            }
        }

        public override void SetStalls(StartPointBase startPoint, float startSpacing, List<Runner> runners)
        {
            base.SetStalls(startPoint, startSpacing, runners);

            // startPoint is read here without a null check, so it must be non-null whenever
            // runners and the controller are both set.
            if (runners != null && stallsCameraController != null)
            {
                stallsCameraController.Initialize(this, runners, startPoint.StallsSideDirection);
            }
        }
    }
}
