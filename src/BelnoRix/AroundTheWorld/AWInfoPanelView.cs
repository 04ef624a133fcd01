/*
 * Drives the info panel from the shared IAWData model: each Changed event works out a status
 * state, shows or hides the abort and next-stage buttons, updates the status icon and label, and
 * shows or hides a countdown. States map to icons and messages through the serialized mapping
 * list. RestartGame and CloseStage each dispatch a signal and keep a loading indicator visible
 * until the success or error callback hides it. The Changed handler is attached in Start and
 * detached in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityLibrary.Extensions;
using UnityLibrary;
using UnityLibrary.Network;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Helpers;
using BelnoRix.Gui;

namespace BelnoRix.AroundTheWorld {
    public class AWInfoPanelView : strange.extensions.mediation.impl.View {

        #region Public Variables

        /// <summary>
        /// One entry per status state: its Icon is shown while that state is current and its
        /// Message goes into the status label.
        /// </summary>
        [Serializable]
        public class StatusBarStateMapping {
            public GameObject Icon;
            public string Message;
            public AwStatusBarState StatusBarState;
        }

        [Inject]
        public IAWData AWData { get; set; }

        [Inject]
        public CloseAWStageSignal CloseAwStageSignal { get; set; }

        [Inject]
        public RestartAWGameSignal RestartAwGameSignal { get; set; }

        [Inject]
        public Constants Constants { get; set; }

        #endregion

        #region Private Variables

        private AwStatusBarState currentState;

        [SerializeField]
        private List<StatusBarStateMapping> statusBarStateMappings;

        [SerializeField]
        private EventButton abortGameButton;

        [SerializeField]
        private EventButton nextStageButton;

        [SerializeField]
        private UILabel nextStageLabel;

        [SerializeField]
        private UILabel statusLabel;

        [SerializeField]
        private GameObject loadingIndicator;

        [SerializeField]
        private TimeoutView timeoutView;

        [SerializeField]
        private UIGrid buttonsGrid;

        private DateTime gameStartedTime;

        [SerializeField]
        private string restartStageString = "Restart Stage";

        [SerializeField]
        private string nextStageString = "Next Stage";

        [SerializeField]
        private string finishGameString = "Finish Game";

        #endregion

        #region Methods

        protected override void Awake () {

            base.Awake();

            // Passes only when the list has as many entries as the enum has values and each entry
            // is non-null, has an icon and names a state no other entry names, so every state is
            // mapped exactly once.
            this.Check("statusBarStateMappings", statusBarStateMappings != null && 
                Enum.GetValues(typeof(AwStatusBarState)).Length == statusBarStateMappings.Count &&
                statusBarStateMappings.All(m => m != null && m.Icon != null && 
                    statusBarStateMappings.Count(s => s.StatusBarState == m.StatusBarState) == 1), LogType.Warning);

            this.Check("statusLabel", statusLabel != null, LogType.Warning);

            this.Check("nextStageLabel", nextStageLabel != null, LogType.Warning);

            this.Check("nextStageButton", nextStageButton != null, LogType.Warning);

            this.Check("abortGameButton", abortGameButton != null, LogType.Warning);

            this.Check("loadingIndicator", loadingIndicator != null, LogType.Warning);

            this.Check("timeoutView", timeoutView != null, LogType.Warning);

            this.Check("buttonsGrid", buttonsGrid != null, LogType.Warning);

        }

        protected override void Start () {

            base.Start();

            // Changes raised before Start are not shown until the next Changed event.
            AWData.Changed += UpdateView;

        }

        protected override void OnDestroy () {

            AWData.Changed -= UpdateView;

            base.OnDestroy();

        }



        private void UpdateView () {

            // While the panel is inactive, events are ignored; nothing refreshes on reactivation
            // until Changed fires again.
            if (!gameObject.activeInHierarchy)
                return;
            
            AwStatusBarState newState = GetStatusBarState();

            UpdateInfoPanelButtons();

            UpdateStatusBar(newState);

            // A start time of DateTime.MinValue means the game has not begun. Otherwise the
            // countdown ends at start plus ATWGameDuration minutes, e.g. a start of 12:00 with a
            // duration of 30 gives 12:30.
            if (AWData.GameStartTime != DateTime.MinValue) {
                timeoutView.Show(AWData.GameStartTime.AddMinutes(Constants.ATWGameDuration));
            }
            else {
                timeoutView.Hide();
            }

        }

        private void UpdateInfoPanelButtons () {
            
            if (AWData == null || AWData.Summary == null)
                return;

            // Note: disable all controls until game activation 
            bool isGameActive = AWData.GameStartTime != DateTime.MinValue;

            // The game counts as finished only once it has started, has timed out and has no bet
            // still waiting for a result.
            var isGameCompleted = AWData.IsGameTimedOut && !AWData.Summary.HasWaitingBet && isGameActive;

            // A finished game overrides the stage label with the finish text.
            nextStageLabel.text = AWData.Summary.IsStageComplete ? nextStageString : restartStageString;
            if (isGameCompleted)
                nextStageLabel.text = finishGameString;

            // Abort is offered only while a started game is running, has not timed out, has no
            // pending bet and its stage is not complete.
            abortGameButton.SetActive (!AWData.Summary.HasWaitingBet && !AWData.IsGameTimedOut && isGameActive && 
                !AWData.Summary.IsStageComplete);
            
            // Needs no pending bet and either a placed bet or a finished game; a lost or cancelled
            // race counts only after stage 1.
            nextStageButton.SetActive (!AWData.Summary.HasWaitingBet && (AWData.Summary.HasAnyBet || isGameCompleted) &&
                (((AWData.Summary.HasLostRace || AWData.Summary.HasCancelledRace) && AWData.CurrentStage > 1) ||
                    AWData.Summary.IsStageComplete || AWData.IsGameTimedOut));

            // The grid is laid out again so the visible buttons are rearranged after the toggles
            // above.
            if (buttonsGrid != null)
                buttonsGrid.Reposition();

        }

        private void UpdateStatusBar (AwStatusBarState newState) {

            StatusBarStateMapping stateMapping = null;

            currentState = newState;

            GameObject lastActiveStateIcon = null;

            // An icon shared by several mappings stays on once its matching entry is found,
            // because later entries with the same Icon keep it active instead of switching it off.
            foreach (var mapping in this.statusBarStateMappings) {
                if (mapping != null) {
                    if (mapping.StatusBarState == newState) {
                        stateMapping = mapping;
                        lastActiveStateIcon = mapping.Icon;
                    }

                    GameObjectHelper.SetActive(mapping.Icon, mapping.StatusBarState == newState ||
                                           (lastActiveStateIcon != null && mapping.Icon == lastActiveStateIcon));
                }
            }

            // A state with no mapping shows "---" in the label.
            statusLabel.SetLabel(stateMapping != null ? stateMapping.Message : "---");

        }

        /// <summary>
        /// Checks run in priority order, so a lost race wins over a pending bet or a timeout.
        /// StageComplete is returned only before the timeout; after it, GameComplete is used.
        /// </summary>
        private AwStatusBarState GetStatusBarState () {

            if (AWData.Summary == null)
                return AwStatusBarState.Undefined;

            if (AWData.Summary.HasLostRace)
                return AwStatusBarState.RaceLost;

            if (AWData.Summary.HasCancelledRace)
                return AwStatusBarState.RaceCancelled;

            if (AWData.Summary.HasWaitingBet)
                return AwStatusBarState.AwaitingResults;

            if (AWData.Summary.CanPlaceBet)
                return AwStatusBarState.PlaceYourBet;

            if (AWData.Summary.IsStageComplete && !AWData.IsGameTimedOut)
                return AwStatusBarState.StageComplete;

            if (AWData.IsGameTimedOut)
                return AwStatusBarState.GameComplete;

            return AwStatusBarState.Undefined;

        }

        /// <summary>
        /// The indicator is cleared in both callbacks; on failure the error message is also logged.
        /// </summary>
        public void RestartGame () {
            
            GameObjectHelper.SetActive(loadingIndicator, true);

            RestartAwGameSignal.Dispatch(() => {
                GameObjectHelper.SetActive(loadingIndicator, false);
            }, (IHttpError e) => {
                GameObjectHelper.SetActive(loadingIndicator, false);
                Debug.LogError(e.Message);
            });

        }

        public void CloseStage () {

            GameObjectHelper.SetActive(loadingIndicator, true);

            CloseAwStageSignal.Dispatch(() => {
                GameObjectHelper.SetActive(loadingIndicator, false);
            }, (IHttpError e) => {
                GameObjectHelper.SetActive(loadingIndicator, false);
                Debug.LogError(e.Message);
            });

        }

        #endregion

    }
}
