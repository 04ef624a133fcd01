/*
 * Serializable group of tutorial objects that start and stop together. StartStep activates every
 * non-null object under the given parent with the same finished callback, and StopStep deactivates
 * them all with the callback it receives.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using System.Collections.Generic;
    using System;

    [Serializable]
    public class TutorialStep : ITutorialStep
    {
        private bool InProgress { get; set; }

        [SerializeField] private List<TutorialObject> tutorialObjects = new List<TutorialObject>();

        public void StartStep(Transform topTerminator, Action finished)
        {
            InProgress = true;
            foreach (var tutorialObj in tutorialObjects)
            {
                if (tutorialObj != null)
                {
                    tutorialObj.Activate(topTerminator, finished);
                }
                else
                {
                    Debug.LogWarning("TutorialStep failed to activate null TutorialObject");
                } 
            }
        }

        public void StopStep(Action finished)
        {
            // Stopping a step that was never started, or stopping it twice, does nothing;
            // StartStep itself has no such guard.
            if (!InProgress)
                return;
            InProgress = false;
            foreach (var tutorialObj in tutorialObjects)
            {
                if (tutorialObj != null)
                {
                    tutorialObj.DeActivate(finished);
                }
            }
        }

        public void AddNewTutorialObject(TutorialObject tutorialObject)
        {
            // Null objects are refused here with a warning, so only the serialized list can hold
            // nulls.
            if (tutorialObject != null)
                tutorialObjects.Add(tutorialObject);
            else
                Debug.LogWarning("TutorialStep failed to add null TutorialObject");
        }
    }
}
