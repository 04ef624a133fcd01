/*
 * Builds one tutorial step per random competitor view and keeps the betting view from
 * repositioning while those tutorial objects are in use. Each object it wraps is added to
 * tutorialObjects and subscribed to. An object's activation turns IsRepositionEnabled off. Its
 * first deactivation unsubscribes and removes it, and repositioning is turned back on once none
 * remain.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using System;
    using UnityLibrary.Extensions;
    using System.Collections.Generic;
    using System.Linq;
    using BelnoRix.Gui;

    public class RaceBettingTutorialStepsGenerator : TutorialStepsGenerator
    {
        [SerializeField]
        private RaceBettingView raceBettingView;

        /// <summary>
        /// Objects created by this generator whose deactivation has not yet been seen; when this
        /// list is empty, repositioning is switched back on.
        /// </summary>
        private List<ITutorialObject> tutorialObjects = new List<ITutorialObject>();

        protected override void Awake()
        {
            base.Awake();
            this.Check("raceBettingView", raceBettingView != null, LogType.Warning);
        }

        protected override void UpdateTutorialStepObjects()
        {
            if (raceBettingView == null)
                return;

            var competitors = raceBettingView.GetRandomCompetitorViews();

            if (competitors != null)
            {
                foreach (var view in competitors)
                {
                    var tutObj = view.GetComponent<TutorialObject>();
                    if (tutObj != null)
                    {
                        ITutorialStep step = TutorialStepFactory.CreateTutorialStep();
                        step.AddNewTutorialObject(tutObj);
                        steps.Add(step);
                        tutorialObjects.Add(tutObj);
                        tutObj.Activated += OnTutObjActivated;
                        tutObj.Deactivated += OnTutObjDeactivated;
                    }
                    else
                        Debug.LogWarning("Failed to get TutorialObject");
                }
            }
            else
                Debug.LogWarning("Failed to get competitors of race");
        }

        private void OnTutObjActivated(ITutorialObject tutorialObject)
        {
            // Contains filters out objects that this generator did not create or has already
            // released.
            if (tutorialObject != null 
                && tutorialObjects.Contains(tutorialObject) 
                && raceBettingView != null)
            {
                raceBettingView.IsRepositionEnabled = false;
            }
        }

        private void OnTutObjDeactivated(ITutorialObject tutorialObject)
        {
            if (tutorialObject != null 
                && tutorialObjects.Contains(tutorialObject))
            {
                tutorialObject.Activated -= OnTutObjActivated;
                tutorialObject.Deactivated -= OnTutObjDeactivated;
                tutorialObjects.Remove(tutorialObject);
                // With three competitor steps, repositioning comes back only after the third
                // object deactivates; the removal above still happens when raceBettingView is
                // null.
                if (raceBettingView != null && !tutorialObjects.Any())
                {
                    raceBettingView.IsRepositionEnabled = true;
                }
            }
        }
    }
}
