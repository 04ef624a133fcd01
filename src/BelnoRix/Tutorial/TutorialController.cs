/*
 * Abstract base that lets a tutorial controller be a strange View and an ITutorialController,
 * leaving showing, starting, stopping, skipping and the InProgress flag to subclasses.
 */
using strange.extensions.mediation.impl;

namespace BelnoRix.Tutorial {
    public abstract class TutorialController : View, ITutorialController {

        #region Properties

        public abstract bool InProgress { get; protected set; }

        #endregion

        #region Public API

        public abstract void Show();
        public abstract void StartTutorial();
        public abstract void StopTutorial();

        public abstract void SkipTutorial();

        #endregion
    }
}
