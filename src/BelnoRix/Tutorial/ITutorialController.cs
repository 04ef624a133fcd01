/*
 * Tutorial control with Show, start, stop and skip, and InProgress reporting whether one is
 * running.
 */
namespace BelnoRix.Tutorial
{
    public interface ITutorialController
    {
        bool InProgress { get; }

        void Show();
        void StartTutorial();
        void StopTutorial();
        void SkipTutorial();
    }
}
