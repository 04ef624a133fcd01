/*
 * Chooses which of several prepared greyhound stage sets to show for a given number of runners,
 * and forwards Open and Remove to the chosen set. Awake hides every set. SetStalls picks one by
 * runner count, activates it and keeps it in the stages field, which Open and Remove then use.
 * Before SetStalls has found a set, Open only runs the base behaviour and Remove does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix
{
    public class GreyhoundStalls : Stalls
    {
        private GreyhoundStages stages;

        [SerializeField]
        private List<RunnerCountStagesMapping> runnerCountStagesList = new List<RunnerCountStagesMapping>();

        protected override void Awake()
        {
            base.Awake();
            this.Check("runnerCountStagesList", runnerCountStagesList.Any() && runnerCountStagesList.All(s => s.Stages != null), LogType.Warning);

            foreach (var runnerCountStages in runnerCountStagesList)
            {
                GameObjectHelper.SetActive(runnerCountStages.Stages, false);
            }
        }

        public void SetStalls(StartPointBase startPoint, float startSpacing, int competitorCount)
        {
            RunnerCountStagesMapping actualRunnerCountStages = null;
            foreach (var runnerCountStages in runnerCountStagesList)
            {
                if (runnerCountStages.Stages != null)
                {
                    // Replaces the current pick with a smaller set that still fits, or with a
                    // larger set while the current pick is too small. Example with limits 4, 6 and
                    // 8: for 5 runners, 4 gives way to 6 and 8 is refused, so 6 is shown. For 10
                    // runners the pick grows to 8.
                    if (actualRunnerCountStages == null ||
                        (runnerCountStages.MaxRunnerCount >= competitorCount && runnerCountStages.MaxRunnerCount < actualRunnerCountStages.MaxRunnerCount) ||
                        (actualRunnerCountStages.MaxRunnerCount < competitorCount && runnerCountStages.MaxRunnerCount > actualRunnerCountStages.MaxRunnerCount))
                    {
                        actualRunnerCountStages = runnerCountStages;
                    }
                }
            }

            if (actualRunnerCountStages != null)
            {
                // Reaching here means no set is large enough for the count, and the largest set
                // found is shown anyway.
                if (actualRunnerCountStages.MaxRunnerCount < competitorCount)
                {
                    Debug.LogWarningFormat("Stalls failed to show stages for {0} runners and show for {1} runners", competitorCount, actualRunnerCountStages.MaxRunnerCount);
                }

                stages = actualRunnerCountStages.Stages;
                GameObjectHelper.SetActive(stages, true);
            }
            else
            {
                Debug.LogWarning("Stalls failed to show stages");
            }
        }

        public void SetStalls(StartPointBase startPoint, float startSpacing, List<Runner> runners)
        {
            // A null list counts as zero runners, which selects the set with the smallest limit
            // when all limits are zero or more.
            SetStalls(startPoint, startSpacing, runners != null ? runners.Count : 0);
        }

        public override void Open()
        {
            base.Open();
            if (stages != null)
            {
                stages.Open();
            }
        }

        public void Remove()
        {
            if (stages != null)
            {
                stages.Remove();
            }
        }

        [Serializable]
        private class RunnerCountStagesMapping
        {
            public GreyhoundStages Stages;
            public int MaxRunnerCount = 1;
        }
    }
}
