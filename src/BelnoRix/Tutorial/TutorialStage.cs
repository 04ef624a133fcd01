/*
 * Abstract tutorial stage whose subclasses start and stop it, call back when done, and set
 * InProgress themselves.
 */
using System;
using UnityEngine;

namespace BelnoRix.Tutorial {

    public abstract class TutorialStage : MonoBehaviour, ITutorialStage {

        #region Properties

        public bool InProgress { get; protected set; }

        #endregion

        #region Public API

        public abstract void StartStage(Action finished);
        public abstract void StopStage(Action finished);

        #endregion
    }
}
