/*
 * Supplies steps configured in the inspector: each time UpdateTutorialStepObjects runs, every
 * non-null entry of staticSteps is appended to the inherited steps list, and null entries are
 * skipped with a warning naming this object.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using System.Collections.Generic;
    using UnityLibrary.Extensions;

    public class StaticTutorialStepsGenerator : TutorialStepsGenerator
    {
        [SerializeField] private List<TutorialStep> staticSteps = new List<TutorialStep>();

        protected override void UpdateTutorialStepObjects()
        {
            if (staticSteps != null)
            {
                foreach (var tuttorialObject in staticSteps)
                {
                    if (tuttorialObject != null)
                        steps.Add(tuttorialObject);
                    else
                        Debug.LogWarningFormat("{0} failed to get TutorialObject", name);
                }
            }
        }
    }
}
