/*
 * Tutorial object that passes its work to the TutorialObject on its first child, which is looked
 * up on the first Activate and kept in tutorialObject. On activation it runs its own base
 * activation and, if that succeeds, activates the child with this transform as the new parent. The
 * child's Activated and Deactivated events are re-emitted as this object's own. Without a child
 * object it logs an error and behaves as a plain TutorialObject.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using System;
    using UnityLibrary.Helpers;

    public class RedirectToChildTutorialObject : TutorialObject
    {
        private TutorialObject tutorialObject;


        public override void Activate(Transform newParent, Action stepFinished)
        {
            if (tutorialObject == null && transform.childCount > 0)
            {
                Transform child = transform.GetChild(0);
                // Only the first child is checked; a childCount above zero means GetChild(0)
                // returns a transform.
                tutorialObject = child != null ? child.GetComponent<TutorialObject>() : null;
            }

            if (tutorialObject != null)
            {
                if(ActivateBase(newParent, stepFinished))
                {
                    tutorialObject.Activated += OnActivated;
                    tutorialObject.Deactivated += OnDeactivate;
                    // The child gets base.FinishStep rather than FinishStep, because this class's
                    // FinishStep override forwards back to the child and would loop.
                    tutorialObject.Activate(transform, base.FinishStep);
                }
            }
            else
            {
                Debug.LogErrorFormat(this, "{0} RedirectToChildTutorialObject failed to get TutorialObject in children", name);
                base.Activate(newParent, stepFinished);
            }
        }

        private void OnActivated(ITutorialObject tutorialObject)
        {
            EmitActivated();
        }

        private void OnDeactivate(ITutorialObject tutorialObject)
        {
            if (tutorialObject != null)
            {
                tutorialObject.Activated -= OnActivated;
                tutorialObject.Deactivated -= OnDeactivate;
                tutorialObject = null;
                EmitDeactivated();
            }
        }

        public override void DeActivate(Action stepFinished)
        {
            if (tutorialObject != null)
            {
                if (DeactivateBase(stepFinished))
                    tutorialObject.DeActivate(base.FinishStep);
            }

            else
                base.DeActivate(stepFinished);
        }

        public override void FinishStep()
        {
            if(tutorialObject != null)
                tutorialObject.FinishStep();
            else 
                base.FinishStep();
        }
    }
}
