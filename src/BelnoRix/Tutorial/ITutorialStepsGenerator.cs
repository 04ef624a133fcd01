/*
 * Hands out tutorial step objects one per call, and ResetStepCounter resets the step counter.
 */
namespace BelnoRix.Tutorial
{
    public interface ITutorialStepsGenerator
    {
        ITutorialStep GenerateTutorialStepObject();
        void ResetStepCounter();
    }
}
