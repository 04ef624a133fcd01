/*
 * Runs one stage by pulling steps from its step generators in order and playing them under
 * view.transform. TryToStartNextStep asks the current generator for a step, and when one comes
 * back it starts that step with TryToStartNextStep as its finished callback. When a generator
 * returns null, its counter is reset and the next generator is asked. After the last generator, or
 * at a null one, the stage raises StageFinished, which holds the callback registered by
 * StartStage.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using UnityLibrary.Additions;
    using UnityLibrary.Extensions;
    using System.Collections.Generic;
    using System.Linq;
    using System;

    public class SimpleTutorialStage : TutorialStage
    {
        [SerializeField] private GameObject view;
        [SerializeField] private List<TutorialStepsGenerator> stepGenerators = new List<TutorialStepsGenerator>();

        private ITutorialStep currTutorialStep;
        private int currStepsGenerator = -1;
  
        
        event Action StageFinished;

        private void Awake()
        {
            this.Check("view", view != null, LogType.Warning);
            this.Check("stepGenerators", !stepGenerators.Contains(null), LogType.Warning);
        }

        private void TryToStartNextStep()
        {
            // The loop starts at the current generator rather than the next one, so one generator
            // can supply several steps: if generator 0 yields two steps and then null, both run
            // before generator 1 is asked.
            for (int i = currStepsGenerator; i < stepGenerators.Count; i++)
            {
                if (stepGenerators[i] == null)
                    break;

                StopCurrTutorialStep();
                var step = stepGenerators[i].GenerateTutorialStepObject();

                if (step != null)
                {
                    currTutorialStep = step;
                    currStepsGenerator = i;
                    currTutorialStep.StartStep(view.transform, TryToStartNextStep);
                    return;
                }
                else
                {
                    stepGenerators[i].ResetStepCounter();
                }
            }

            EventSender.SendEvent(StageFinished);
        }

        private void StopCurrTutorialStep()
        {
            if (currTutorialStep != null)
            {
                currTutorialStep.StopStep(TryToStartNextStep);
                currTutorialStep = null;
            }
        }

        public override void StartStage(Action finished)
        {
            if (InProgress)
            {
                Debug.LogWarning("Tutorial stage is in progress");
                return;
            }
            InProgress = true;
            currStepsGenerator = 0;
            // The listener is added before the first step starts, so a stage that ends during that
            // call still calls it.
            StageFinished += finished;
            TryToStartNextStep();
        }

        public override void StopStage(Action finished)
        {
            if (!InProgress)
            {
                Debug.LogWarning("Tutorial stage is not in progress");
                return;
            }

            // An empty generator list leaves the index at 0 with no entry to reset, hence the
            // range check.
            if (currStepsGenerator >= 0 && currStepsGenerator < stepGenerators.Count 
                && stepGenerators[currStepsGenerator] != null)
            {
                stepGenerators[currStepsGenerator].ResetStepCounter();
            }

            StopCurrTutorialStep();
            currStepsGenerator = -1;
            InProgress = false; 
            // Removal matches by delegate, so the caller must pass the same callback it gave
            // StartStage; the controller passes TryToStartNextStage both times.
            StageFinished -= finished;
        }
    }
}
