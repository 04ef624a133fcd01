/*
 * A preface controller that steps through its cameras on a timer. Start gives RunnerController's
 * runners to Initialize, turns on at once if the controller is already initialized, and ties
 * TurnOn and TurnOff to the Initialized and RunnersReady events. TurnOn puts all cameras on
 * standby, then starts a coroutine that activates cameras[i] and waits timeSequence[i] seconds
 * before the next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class JumpsPrefaceCameraController : PrefaceCameraController 
	{
        [SerializeField]
        private List<float> timeSequence = new List<float>();

        [Inject]
        public RunnerController RunnerController { get; set; }
        
		
        protected override void Awake()
		{
			base.Awake();

			if(timeSequence.Count != cameras.Count)
			{
                Debug.LogWarningFormat(this, "JumpsPrefaceCameraController.timeSequence.Count should be equal to cameras.Count", LogType.Warning);
			}
        }

        
        protected override void Start()
        {
			base.Start();

			if(RunnerController != null)
			{
				Initialize(RunnerController.Runners);

				// This covers a controller that was initialized before this Start ran, when its
				// Initialized event has already fired.
				if(RunnerController.IsInitialized)
				{
                    TurnOn();
                }
                RunnerController.Initialized += TurnOn;
                RunnerController.RunnersReady += TurnOff;
            }
        }

        protected override void OnDestroy()
        {
            if(RunnerController != null)
            {
                RunnerController.Initialized -= TurnOn;
                RunnerController.RunnersReady -= TurnOff;
            }
        }


		public override void TurnOn ()
		{
			// Standby stops running coroutines, so a repeated TurnOn restarts the sequence instead
			// of running two at once.
			Standby ();

			StartCoroutine(ShowInSequence());
		}

		public IEnumerator ShowInSequence()
		{
			// With lists of different lengths the shorter one decides the count: four cameras and
			// three times show only the first three cameras.
			int count = Mathf.Min(timeSequence.Count, cameras.Count);

			for(int i = 0; i < count; i++)
			{
                ActivateCamera(cameras[i], runners);
                yield return new WaitForSeconds(timeSequence[i]);
            }
		}
	}
}
