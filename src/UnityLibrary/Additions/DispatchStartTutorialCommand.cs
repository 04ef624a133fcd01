/*
 * A command whose Execute dispatches the injected StartTutorialSignal and then records a
 * tutorial-view event in analytics. Without the signal nothing happens, and without the analytics
 * manager only the dispatch runs.
 */
using BelnoRix;
using strange.extensions.mediation.impl;
using UnityEngine;

namespace UnityLibrary.Additions {

    public class DispatchStartTutorialCommand : View, ICommand {

        #region Properties

        [Inject]
        public StartTutorialSignal StartTutorialSignal { get; set; }

        [Inject]
        public IAnalyticsManager AnalyticsManager { get; set; }
        #endregion

        #region ICommand Implentation

        public void Execute() {

            if (StartTutorialSignal != null) {
                StartTutorialSignal.Dispatch();
                Track();
            }
        }

        #endregion

        private void Track() {
            if (AnalyticsManager == null) {
                return;
            }
            AnalyticsManager.TrackViewTutorialEvent();
        }
    }
}
