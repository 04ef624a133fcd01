/*
 * Builds a single tutorial step from the TutorialObject on the first race view of the upcoming
 * races list. The wrapped object is stored in currTutorialObject and subscribed to. Its activation
 * turns off repositioning on the upcoming races view. Its deactivation unsubscribes, clears the
 * field and turns repositioning back on.
 */
namespace BelnoRix.Tutorial
{
    using BelnoRix.Gui;
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class UpcomingRacesTutorialStepsGenerator : TutorialStepsGenerator
    {
        [SerializeField]
        private RegularGame regularGame;

        [SerializeField]
        private TutorialController tutorialController;

        private TutorialObject currTutorialObject;

        protected override void Awake()
        {
            base.Awake();
            this.Check("regularGame", regularGame != null, LogType.Warning);
            this.Check("tutorialController", tutorialController != null, LogType.Warning);
        }

        protected override void UpdateTutorialStepObjects()
        {
            // If any of the three references is missing, no step is added and nothing is logged
            // here.
            if (regularGame == null || regularGame.UpcomingRacesView == null || tutorialController == null)
                return;

            var raceView = regularGame.UpcomingRacesView.GetFirstRaceView();
            
            if (raceView != null)
            {
                // Each call overwrites currTutorialObject, so the deactivation handler only knows
                // the object from the latest call.
                currTutorialObject = raceView.GetComponent<TutorialObject>();
                if (currTutorialObject != null)
                {
                    currTutorialObject.Activated += OnTutObjActivated;
                    currTutorialObject.Deactivated += OnTutObjDeactivated;
                    ITutorialStep step = TutorialStepFactory.CreateTutorialStep();
                    step.AddNewTutorialObject(currTutorialObject);
                    steps.Add(step);
                }
                else
                    Debug.LogWarning("UpcomingRacesTutorialStepsGenerator failed to get TutorialObject");
            }
            else
                Debug.LogWarning("UpcomingRacesTutorialStepsGenerator failed to get first race");
        }

        private void OnTutObjActivated(ITutorialObject tutorialObject)
        {
            // The argument is ignored, so any object this handler is subscribed to turns
            // repositioning off.
            if (regularGame != null && regularGame.UpcomingRacesView != null)
            {
                regularGame.UpcomingRacesView.IsRepositionEnabled = false;
            }
        }

        private void OnTutObjDeactivated(ITutorialObject tutorialObject)
        {
            // The null check means that only the first deactivation after a step is built restores
            // repositioning.
            if (currTutorialObject != null)
            {
                currTutorialObject.Activated -= OnTutObjActivated;
                currTutorialObject.Deactivated -= OnTutObjDeactivated;
                currTutorialObject = null;
                if (regularGame != null && regularGame.UpcomingRacesView != null)
                {
                    regularGame.UpcomingRacesView.IsRepositionEnabled = true;
                }
            }
        }
    }
}
