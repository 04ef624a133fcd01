/*
 * Hands camera duty from a group of replaceable cameras to a set of specific cameras and back
 * again. SwitchOn turns camerasToReplace off, puts each specific camera on standby and listens for
 * its power-mode changes. Each specific camera that goes from Off to Standby is recorded once.
 * When as many distinct cameras as specificCameras holds have done so and switchBack is set,
 * SwitchOff turns the specific cameras off, stops listening and returns the replaced cameras to
 * standby.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;
using strange.extensions.mediation.impl;

namespace BelnoRix
{
	/// Switches given cameras off and specified ones to standby mode 
    /// When specified camera becomes active other cameras are turned off
	public class CameraSwitch : View 
	{
        [SerializeField]
        private StartPointBase startPoint;
        [SerializeField] 
		private List<WatchingCamera> specificCameras = new List<WatchingCamera>();
        [SerializeField]
        private List<WatchingCamera> camerasToReplace = new List<WatchingCamera>();
        [SerializeField]
        private bool switchBack = true;

		/// <summary>
		/// Distinct specific cameras that have gone from Off to Standby since the last SwitchOn,
		/// which clears this list.
		/// </summary>
		private List<WatchingCamera> usedSpecCameras;


        public StartPointBase StartPoint
		{
			get { return startPoint; }
		}


        protected override void Awake()
        {
			base.Awake();

            this.Check("startPoint", startPoint != null);
            this.Check("cameras", specificCameras.Count > 0 && specificCameras.All(c => c != null));
            this.Check("cameras", camerasToReplace.All(c => c != null));


            // Specific cameras start in Off mode until SwitchOn is called.
            foreach(var cam in specificCameras)
            {
                if(cam != null)
				{
                    cam.Off();
                }
            }

            // The list is sized for the case where every specific camera gets used.
            usedSpecCameras = new List<WatchingCamera>(specificCameras.Count);
        }


        private void OnCameraModeChanged(WatchingCamera wcamera, WatchingCamera.PowerMode prevPowerMode, WatchingCamera.PowerMode newPowerMode)
        {
			if(prevPowerMode == WatchingCamera.PowerMode.Off && 
			   newPowerMode == WatchingCamera.PowerMode.Standby)
            {
                // The Contains check means a camera that cycles several times is counted once.
                if(!usedSpecCameras.Contains(wcamera))
                {
                    usedSpecCameras.Add(wcamera);
                }
                
                // If its last of used camers then
                if(usedSpecCameras.Count >= specificCameras.Count
				   && switchBack)
                {
					SwitchOff();
                }
            }
        }

		public void SwitchOn()
		{
			usedSpecCameras.Clear();
			foreach(var cam in camerasToReplace)
			{
                if(cam != null)
				{
                    cam.Off();
                }
            }

            foreach(var cam in specificCameras)
			{
                if(cam != null)
				{
                    cam.Standby();
                    // The handler is attached after this Standby call, so if the event is raised
                    // during that call, this change is not counted.
                    cam.PowerModeChanged += OnCameraModeChanged;
                }
            }
        }

        public void SwitchOff()
		{
            foreach(var cam in specificCameras)
			{
                if(cam != null)
				{
                    cam.Off();
                    // SwitchOff can run from inside OnCameraModeChanged, so it detaches the
                    // handler from every specific camera here.
                    cam.PowerModeChanged -= OnCameraModeChanged;
                }
            }

			foreach(var cam in camerasToReplace)
			{
                if(cam != null)
				{
                    cam.Standby();
                }
            }
        }
	}
}
