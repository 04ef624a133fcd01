/*
 * Tutorial object that finishes its step a fixed time after activation, using a coroutine started
 * in Activate.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using System.Collections;
    using UnityLibrary.Extensions;
    using System;

    public class WaiterTutorialObject : TutorialObject
    {
        [SerializeField] private float delay;

        protected override void Awake()
        {
            base.Awake();
            this.Check("buttons", delay >= 0, LogType.Warning);
        }

        private IEnumerator DelayedFinishStep()
        {
            // WaitForSeconds counts scaled time: with delay 2 and a time scale of 1, FinishStep
            // runs about two seconds after Activate.
            yield return new WaitForSeconds(delay);
            FinishStep();
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            StartCoroutine(DelayedFinishStep());
        }
    }
}
