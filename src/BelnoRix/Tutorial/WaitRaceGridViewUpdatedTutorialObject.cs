/*
 * Tutorial object that activates normally and then finishes its step when regularGame raises
 * Initialized; DeActivate removes that handler.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using BelnoRix.Gui;

    public class WaitRaceGridViewUpdatedTutorialObject : TutorialObject
    {
        [SerializeField] private RegularGame regularGame;

        protected override void Awake()
        {
            base.Awake();
            this.Check("regularGame", regularGame != null, LogType.Warning);
        }

        public override void Activate(Transform newParent, Action stepFinished)
        {
            base.Activate(newParent, stepFinished);
            if (regularGame != null)
                regularGame.Initialized += FinishStep;
        }

        public override void DeActivate(Action stepFinished)
        {
            base.DeActivate(stepFinished);
            // Unsubscribing on deactivation keeps a later Initialized from finishing a step that
            // is no longer active.
            if (regularGame != null)
                regularGame.Initialized -= FinishStep;
        }
    }
}
