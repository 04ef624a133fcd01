/*
 * Creates each new step as an empty TutorialStep behind ITutorialStep.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;

    public static class TutorialStepFactory
    {
        public static ITutorialStep CreateTutorialStep()
        {
            return new TutorialStep();
        }
    }
}
