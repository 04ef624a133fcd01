/*
 * A step starts under a topTerminator Transform and stops, each with a finished callback, and can
 * be given further TutorialObject instances.
 */
using System;
using UnityEngine;

namespace BelnoRix.Tutorial
{
    public interface ITutorialStep
    {
        void StartStep(Transform topTerminator, Action finished);
        void StopStep(Action finished);
        void AddNewTutorialObject(TutorialObject tutorialObject);
    }
}
