/*
 * Tutorial object that is activated under a new parent Transform and deactivated, each call taking
 * a stepFinished callback, and that raises Activated and Deactivated with itself.
 */
using System;
using UnityEngine;

namespace BelnoRix.Tutorial
{
    public interface ITutorialObject
    {
        event Action<ITutorialObject> Activated;
        event Action<ITutorialObject> Deactivated;

        void Activate(Transform newParent, Action stepFinished);
        void DeActivate(Action stepFinished);
    }
}
