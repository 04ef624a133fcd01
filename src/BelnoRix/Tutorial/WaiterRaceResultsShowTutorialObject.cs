/*
 * Ends its step when raceResultsView raises Shown: Activate subscribes FinishStep after the base
 * activation, and DeActivate unsubscribes it after the base deactivation.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class WaiterRaceResultsShowTutorialObject : TutorialObject
    {
        [SerializeField] 
        private RaceResultsView raceResultsView;

        protected override void Awake()
        {
            base.Awake();
            this.Check("raceResultsView", raceResultsView != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            // With no results view assigned nothing is subscribed, so Shown cannot finish this
            // step.
            if (raceResultsView != null)
                raceResultsView.Shown += FinishStep;
        }

        public override void DeActivate(Action stepFinished)
        {
            base.DeActivate(stepFinished);
            if (raceResultsView != null)
                raceResultsView.Shown -= FinishStep;
        }
    }

}
