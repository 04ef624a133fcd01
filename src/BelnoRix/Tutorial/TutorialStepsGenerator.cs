/*
 * Builds tutorial steps lazily and hands them out in order. The first request fills steps through
 * UpdateTutorialStepObjects if the list is empty, each call advances currStep, and past the end
 * null is returned. Example: with three steps the calls yield steps 0, 1 and 2, then null until
 * ResetStepCounter restarts from the first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelnoRix.Tutorial {

    public abstract class TutorialStepsGenerator : MonoBehaviour, ITutorialStepsGenerator {

        #region Fields

        protected List<ITutorialStep> steps = new List<ITutorialStep>();
        private int currStep = -1;

        #endregion

        #region Overrides

        protected virtual void Awake() {
        }

        #endregion

        #region Segments

        private void TryUpdateTutorialStepObjects() {
            if (steps.Any())
                return;

            UpdateTutorialStepObjects();
        }

        protected abstract void UpdateTutorialStepObjects();

        #endregion

        #region Logic

        public virtual ITutorialStep GenerateTutorialStepObject() {
            TryUpdateTutorialStepObjects();

            if (currStep >= -1
                && currStep + 1 < steps.Count) {

                ++currStep;
                return steps[currStep];
            }

            return null;
        }

        public void ResetStepCounter() {
            currStep = -1;
        }

        #endregion
    }
}
