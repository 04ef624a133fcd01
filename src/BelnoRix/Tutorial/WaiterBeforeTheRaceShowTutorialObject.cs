/*
 * Tutorial object that waits for the before-the-race view: after base activation it subscribes
 * FinishStep to beforeTheRaceView.Shown, so showing that view finishes the step.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class WaiterBeforeTheRaceShowTutorialObject : TutorialObject
    {
        [SerializeField]
        private BeforeTheRaceView beforeTheRaceView;

        protected override void Awake()
        {
            base.Awake();
            this.Check("beforeTheRaceView", beforeTheRaceView != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            if (beforeTheRaceView != null)
                beforeTheRaceView.Shown += FinishStep;
        }

        public override void DeActivate(Action stepFinished)
        {
            base.DeActivate(stepFinished);
            // Removed after base deactivation, so a later Shown does not call FinishStep on this
            // inactive object.
            if (beforeTheRaceView != null)
                beforeTheRaceView.Shown -= FinishStep;
        }
    }
}
