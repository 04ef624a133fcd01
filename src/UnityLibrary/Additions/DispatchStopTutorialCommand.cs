/*
 * A command whose Execute dispatches the injected StopTutorialSignal, doing nothing when the
 * signal was not injected.
 */
using BelnoRix;
using strange.extensions.mediation.impl;

namespace UnityLibrary.Additions {

    public class DispatchStopTutorialCommand : View, ICommand {

        #region Properties

        [Inject]
        public StopTutorialSignal StopTutorialSignal { get; set; }

        #endregion

        #region ICommand Implentation

        public void Execute() {

            if (StopTutorialSignal != null) {
                StopTutorialSignal.Dispatch();
            }
        }

        #endregion
    }
}
