/*
 * Hint that shows a tutorial-finish view and reports which game type the player finished. Start
 * wires the finish button to Finish and each start button to OnStartButton and then TryToShow,
 * removing earlier subscriptions first so that running Start again does not add them twice.
 * Activate shows onTutorialFinishView, and Finish raises OnFinishButonPressed with gameType before
 * the base finish.
 */
namespace BelnoRix.Hint
{
    using UnityEngine;
    using System;
    using UnityLibrary.Helpers.NGUI;

    public class TutorialEndHint : HintBase
    {
        [SerializeField] private EventButton[] buttonsToStart;
        [SerializeField] private GameObject onTutorialFinishView;
        [SerializeField] private EventButton finishButton;
        [SerializeField] private HintGame gameType = HintGame.ANY;
        

        public Action<HintGame> OnFinishButonPressed;

        private bool startButtonClicked = false;

        protected override void Start()
        {
            finishButton.Clicked -= Finish;
            finishButton.Clicked += Finish;

            foreach (var startButton in buttonsToStart)
            {
                startButton.Clicked -= OnStartButton;
                startButton.Clicked -= TryToShow;
                // Subscription order matters: OnStartButton runs before TryToShow on the same
                // click, so startButtonClicked is already set when Activate checks it.
                startButton.Clicked += OnStartButton;
                startButton.Clicked += TryToShow;
            }

            text = uid;
            base.Start();
        }

        

        protected override void ResetHint()
        {
            startButtonClicked = false;
            base.ResetHint();
        }

        private void OnStartButton()
        {
            if(HintController.MandatoryExecuted)
                startButtonClicked = true;
        }

        protected override bool Activate(Action onFinish)
        {
            // With HintGame.ANY every check is skipped, and the view is shown even if it is
            // already active.
            if (gameType != HintGame.ANY)
            {
                if(onTutorialFinishView.activeInHierarchy || !HintController.MandatoryExecuted || !startButtonClicked)
                    return false;
            }

            onTutorialFinishView.SetActive(true);

            return true;
        }

        protected override bool Deactivate()
        {
            if (onTutorialFinishView == null || !onTutorialFinishView.activeInHierarchy)
                return false;

            onTutorialFinishView.SetActive(false);
            return true;
        }

        protected override void HintController_TutorialFinished(HintGame obj)
        {
            
        }

        protected override void Finish()
        {
            if (OnFinishButonPressed != null)
                OnFinishButonPressed(gameType);
            base.Finish();
        }
    }
}
