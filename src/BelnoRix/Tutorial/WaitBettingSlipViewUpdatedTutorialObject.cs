/*
 * Tutorial object whose Activate and DeActivate are both empty overrides, so neither base method
 * runs; bettingSlipView is only checked in Awake, where a missing one logs a warning.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class WaitBettingSlipViewUpdatedTutorialObject : TutorialObject
    {
        [SerializeField] private BettingSlipView bettingSlipView;

        protected override void Awake()
        {
            base.Awake();
            this.Check("bettingSlipView", bettingSlipView != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {

        }

       
        public override void DeActivate(Action stepFinished)
        {

        }
    }
}
