using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	public class FinishCamera : WatchingCamera 
	{
        [SerializeField]
        private Transform finish;
        [SerializeField]
        private float remainingDistanceTolerance = 10f;
        [SerializeField]
        private float finishAngleTolerance = 5f;
        
        // Camera rotation to finish
        private float finishAngle;
        private float finishAngleDelta;
        private float currentCamAngle;
        private float lastCamAngleDelta;
        private Transform camTransform;
        
        private bool turningToFinish;
        private bool replayStarted;


        [Inject] 
        public RunnerController RunnerController { get; set; }


        protected override void Awake()
        {
			base.Awake();

			this.Check("finish", finish != null);

            camTransform = cam.transform;

            camTransform.LookAt(finish);
            finishAngle = camTransform.localEulerAngles.y;
        }


        protected override void Start()
        {
			RunnerController.ReplayStarted += OnReplayStarted;
		}

        private void OnReplayStarted()
        {
			replayStarted = true;
        }


        protected override void UpdateView()
        {
            currentCamAngle = camTransform.eulerAngles.y;

            finishAngleDelta = finishAngle - currentCamAngle;

			if(!turningToFinish)
			{
                base.UpdateView();

                lastCamAngleDelta = camTransform.eulerAngles.y - currentCamAngle;
                currentCamAngle = camTransform.eulerAngles.y;

                if(Mathf.Abs(finishAngleDelta) <= finishAngleTolerance)
				{
                    if(!replayStarted)
					{
						float remainDist = GetMinRemaingDistance();

                        if(remainDist < remainingDistanceTolerance && remainDist > 0)
						{
                            StopFollowing();
                        }
                    }
					else
					{
                        StopFollowing();
                    }     
                }
            }
			else
			{
                if(Mathf.Abs(finishAngleDelta) >= finishAngleTolerance
				   && finishAngleDelta * lastCamAngleDelta > 0)
				{
                    var delta = Mathf.Min(lastCamAngleDelta, 
                        finishAngleDelta * Time.deltaTime * rotationDamping);
                    
                    var rot = Quaternion.AngleAxis(delta, Vector3.up);
                    
                    camTransform.rotation = rot * camTransform.rotation;
                    
                    #if UNITY_EDITOR
                    Debug.DrawRay(rot * Vector3.up * 7, camTransform.forward * 10, Color.yellow);
                    #endif
                }

            }

        }

		public override void StartFollowing()
		{
			turningToFinish = false;
			base.StartFollowing();
		}

		public override void StopFollowing()
		{
			turningToFinish = true;
			base.StopFollowing();
    }

        #region Extension methods

        /// <summary>
        /// Gets the minimum remaing distance among runners
        /// </summary>
        /// <returns>The minimum remaing distance among runners or negative value.</returns>
        float GetMinRemaingDistance()
        {
            if(runners == null)
            {
                return -1;
            }
            
            return runners.Min(r => r.RemainingDistance);
        }

        #endregion
	}
}
