/*
 * A stage starts and stops, each call reporting completion through its finished callback.
 */
using System;

namespace BelnoRix.Tutorial
{
    public interface ITutorialStage
    {
        void StartStage(Action finished);
        void StopStage(Action finished);
    }
}
