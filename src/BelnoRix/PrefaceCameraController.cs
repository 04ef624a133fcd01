/*
 * Manages the child WatchingCameras used for preface shots. Awake collects them and puts them on
 * standby. Initialize must supply the runners before TurnOn, which shows the first camera
 * following them. ActivateCamera returns the previous current camera to standby before showing the
 * new one and records each activation in usedCameras. TurnOff and Standby stop the coroutines
 * started on this component before switching every camera off or to standby.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;
using strange.extensions.mediation.impl;

namespace BelnoRix
{
	/// Controls switching between camera while showing various preface shots
	public class PrefaceCameraController : View 
	{
        protected List<WatchingCamera> cameras = new List<WatchingCamera>();
        /// <summary>
        /// Each activation is appended here, repeats included; this class never clears the list.
        /// </summary>
        protected List<WatchingCamera> usedCameras = new List<WatchingCamera>();

        protected List<Runner> runners;
        protected WatchingCamera currentCamera;

        
        protected override void Awake()
        {
			base.Awake();

            cameras = GetComponentsInChildren<WatchingCamera>().ToList();
            if(this.Check("cameras", cameras.Count > 0 && cameras.All(c => c != null)))
			{
				foreach(var cam in cameras)
				{
					cam.Standby();
				}
            }
        }

        public virtual void Initialize(List<Runner> runners)
		{
			// A null argument becomes an empty list, so cameras always receive a list to follow.
			this.runners = runners != null ? runners : new List<Runner>();
		}

        public virtual void TurnOn()
        {
            Standby();

            var cam = cameras.FirstOrDefault();
            if(cam != null)
            {
                ActivateCamera(cam, runners);
            }
        }
        public virtual void TurnOff()
		{
			StopAllCoroutines();

			foreach(var cam in cameras)
			{
				cam.Off();
			}
        }
        public virtual void Standby()
		{
			StopAllCoroutines();

            foreach(var cam in cameras)
			{
				cam.Standby();
			}
        }

        public virtual void ActivateCamera(WatchingCamera cam, List<Runner> runnersToFollow)
		{
			if(currentCamera != null)
            {
                currentCamera.Standby();
            }

            currentCamera = cam;
            currentCamera.Show(runnersToFollow, true);

            usedCameras.Add(currentCamera);
        }

        /// <summary>
        /// Mirrors each camera across its parent's local X axis; for example, localPosition (3, 1,
        /// 0) becomes (-3, 1, 0).
        /// </summary>
        protected void FlipCameras()
        {
            foreach(var cam in cameras)
            {
                var targetPos = cam.transform.localPosition;
                targetPos.x = -targetPos.x;
                cam.transform.localPosition = targetPos;
            }
        }
    }
}
