/*
 * Builds one tutorial step for each competitor view that raceBettingView.GetRandomCompetitorViews
 * returns, each step holding that view's TutorialObject, and appends the steps to the inherited
 * steps list. Views without a TutorialObject are skipped with a warning.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Extensions;
    using BelnoRix.Gui;

    public class LobbyTutorialStepsGenerator : TutorialStepsGenerator
    {
        [SerializeField]
        private RaceBettingView raceBettingView;

        protected override void Awake()
        {
            base.Awake();
            this.Check("raceBettingView", raceBettingView != null, LogType.Warning);
        }

        protected override void UpdateTutorialStepObjects()
        {
            // Without the view no steps are added, and nothing is logged here beyond the warning
            // from Awake.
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
                    }
                    else
                        Debug.LogWarning("Failed to get TutorialObject");
                }
            }
            else
                Debug.LogWarning("Failed to get competitors of race");
        }
    }
}
