/*
 * Finishes its step the next time raceBettingView raises Shown after activation; without the view
 * it warns in Awake and then only runs the base behaviour.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class WaiterRaceBettingViewShowTutorialObject : TutorialObject
    {
        [SerializeField]
        private RaceBettingView raceBettingView;

        protected override void Awake()
        {
            base.Awake();
            this.Check("raceBettingView", raceBettingView != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            if (raceBettingView != null)
                raceBettingView.Shown += FinishStep;
        }

        public override void DeActivate(Action stepFinished)
        {
            base.DeActivate(stepFinished);
            // Deactivation drops the Shown handler, so the view showing later has no effect on
            // this object.
            if (raceBettingView != null)
                raceBettingView.Shown -= FinishStep;
        }
    }
}
