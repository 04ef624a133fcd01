/*
 * Shows a row of slots for the runners with the smallest values from
 * RunnerController.GetRunnersDistances, refreshes them while the race runs, and lets the player
 * pick one of them. Awake hides the content and hooks up the two mode buttons. Start either waits
 * for RaceStarted, which builds the slots and shows them after five seconds, or, if the race has
 * already started, builds and shows them at the end of the frame. While raceinProgress is set,
 * Update refreshes at most every updateInterval; FirstRunnerFinished hides everything and
 * FinishSoon turns selection off. Each assignment to WorkingMode dispatches the selected or
 * deselected signal and redraws, so the slot-to-runner map, the selected runner and the mode are
 * state shared by every refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelnoRix.Gui;

using strange.extensions.mediation.impl;

using UnityEngine;

using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class FrontRunnersView : View
    {
        /// <summary>
        /// Selection state of the panel. Disabled is the first member, so it is the starting value
        /// of workingMode, and it keeps both mode buttons and the hint hidden until Show or a
        /// button changes it.
        /// </summary>
        private enum Mode
        {
            Disabled,
            Unselectable,
            Selectable,
            Selected
        }

        [SerializeField] private FrontRunnerView frontRunnerPrefab;

        [SerializeField] private UIWidget mainWidget;
        [SerializeField] private GameObject content;
        [SerializeField] private Transform leadersContainer;
        [SerializeField] private EventButton selectableModeButton;
        [SerializeField] private EventButton unselectableModeButton;

        [SerializeField] private UILabel runnerSelectionHintLabel;
        [SerializeField] private string selectRunnerText;
        [SerializeField] private string runnerSelectedText;
        [SerializeField] private string runnerSelectedGyroText;

        /// <summary>
        /// Maps each created slot to the runner it currently displays, or to null when no runner is
        /// left for it. Its enumeration position doubles as the slot index used by Reposition,
        /// UpdateRacePositions and UpdateView.
        /// </summary>
        private Dictionary<FrontRunnerView, Runner> leaderViews = new Dictionary<FrontRunnerView, Runner>();


        private bool raceinProgress;
        private float lastUpdateTime;
        /// <summary>
        /// Seconds between refreshes in Update. At 60 frames per second a frame lasts about 0.0167
        /// s, so every frame passes the check.
        /// </summary>
        private float updateInterval = 0.015f;

        /// <summary>
        /// Seconds DelayedShow waits after RaceStarted before calling Show.
        /// </summary>
        private float delayBeforeRaceStart = 5;

        /// <summary>
        /// Width of one slot, read from the first slot's MainWidjet in InitLeaders. It stays zero
        /// if that widget is missing, and then Reposition does nothing.
        /// </summary>
        private float leaderViewWidth;
        /// <summary>
        /// Equal gap left before, between and after the slots across mainWidget.
        /// </summary>
        private float distBetweenFrontRunners;

        private Runner selectedRunner;
        private IList<Runner> runners;

        /// <summary>
        /// Set once the matching hint has been shown, so each hint text appears only the first time
        /// its mode is entered.
        /// </summary>
        private bool wasSelectRunnerHint;
        private bool wasRunnerSelectedHint;

        private Mode workingMode;

        [Inject] public RunnerController RunnerController { get; set; }
        [Inject] public RunnerSelectedSignal RunnerSelectedSignal { get; set; }
        [Inject] public RunnerDeselectedSignal RunnerDeselectedSignal { get; set; }

        private Mode WorkingMode
        {
            get { return workingMode; }
            // Every assignment redraws, even when the value is unchanged. Selected dispatches
            // RunnerSelectedSignal with selectedRunner, so callers must set selectedRunner first.
            // Any other mode dispatches RunnerDeselectedSignal only if a runner was selected, and
            // then clears it.
            set
            {
                workingMode = value;

                switch (workingMode)
                {
                    case Mode.Selected:
                    {
                        RunnerSelectedSignal.Dispatch(selectedRunner);
                    }
                        break;

                    default:
                    {
                        if (selectedRunner != null)
                        {
                            RunnerDeselectedSignal.Dispatch();
                        }
                        selectedRunner = null;
                    }
                        break;
                }

                // Redraws at once instead of waiting for the next throttled Update, which also
                // covers mode changes while Update is returning early.
                UpdateView();
            }
        }

        private void OnSelectableModeButtonClicked()
        {
            WorkingMode = Mode.Selectable;
        }

        private void OnUnselectableModeButtonClicked()
        {
            WorkingMode = Mode.Unselectable;
        }

        /// <summary>
        /// Forcing Disabled deselects any runner and hides both buttons and the hint.
        /// </summary>
        private void OnRunnerControllerFinishSoon()
        {
            WorkingMode = Mode.Disabled;
        }

        #region mono

        protected override void Awake()
        {
            base.Awake();

            // A missing reference only logs a warning here and does not stop the view.
            this.Check("runnerSelectionHintLabel", runnerSelectionHintLabel != null, LogType.Warning);
            this.Check("frontRunnerPrefab", frontRunnerPrefab != null, LogType.Warning);
            this.Check("mainWidget", mainWidget != null, LogType.Warning);
            this.Check("LeadersContainer", leadersContainer != null, LogType.Warning);

            if(this.Check("content", content != null, LogType.Warning))
            {
                // Content starts hidden; Show turns it on.
                content.SetActive(false);
            }

            if (this.Check("selectableModeButton", selectableModeButton != null, LogType.Warning))
            {
                selectableModeButton.Clicked += OnSelectableModeButtonClicked;
            }

            if (this.Check("unselectableModeButton", unselectableModeButton != null, LogType.Warning))
            {
                unselectableModeButton.Clicked += OnUnselectableModeButtonClicked;
            }
        }

        protected override void Start()
        {
            base.Start();

            if (this.Check("RunnerController", RunnerController != null, LogType.Warning))
            {
                // Only one of these paths builds the slots: the RaceStarted handler, or
                // DelayedInit when IsRaceStarted is already true.
                if (!RunnerController.IsRaceStarted)
                {
                    RunnerController.RaceStarted += OnRaceStarted;
                }
                else
                {
                    StartCoroutine(DelayedInit());
                }

                RunnerController.FirstRunnerFinished += OnFirstRunnerFinished;
                RunnerController.FinishSoon += OnRunnerControllerFinishSoon;
            }
        }

        private IEnumerator DelayedInit()
        {
            // Waits until the end of the current frame before building and showing the slots.
            // Unlike the RaceStarted path, it skips the five-second delay.
            yield return new WaitForEndOfFrame();

            InitLeaders();

            Show();
        }

        protected override void OnDestroy()
        {
            // Detaches the click handler from every slot that still exists. Slots already
            // destroyed compare equal to null in Unity and are skipped.
            foreach (var pair in leaderViews)
            {
                if (pair.Key != null)
                {
                    pair.Key.Clicked -= OnRunnerViewClicked;
                }
            }

            if (RunnerController != null)
            {
                // Removing a handler that was never added, such as RaceStarted when the race had
                // already started, is a no-op for C# events.
                RunnerController.RaceStarted -= OnRaceStarted;
                RunnerController.FirstRunnerFinished -= OnFirstRunnerFinished;
                RunnerController.FinishSoon -= OnRunnerControllerFinishSoon;
            }

            if (selectableModeButton != null)
            {
                selectableModeButton.Clicked -= OnSelectableModeButtonClicked;
            }

            if (unselectableModeButton != null)
            {
                unselectableModeButton.Clicked -= OnUnselectableModeButtonClicked;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            // Nothing refreshes before Show sets raceinProgress, after the first runner finishes,
            // or while there are fewer than two runners.
            if (!raceinProgress
                || RunnerController.Runners.Count() < 2)
            {
                return;
            }

            // If the last refresh ran at 2.000 s, a frame at 2.010 s is skipped and a frame at
            // 2.016 s refreshes.
            if (Time.timeSinceLevelLoad - lastUpdateTime < updateInterval)
            {
                return;
            }
            lastUpdateTime = Time.timeSinceLevelLoad;

            UpdateView();
        }

        #endregion mono

        #region call_back

        /// <summary>
        /// Clicks count only in Selectable or Selected mode. selectedRunner is assigned before the
        /// mode so the Selected signal carries it, and clicking another slot while in Selected
        /// switches the selection to that runner.
        /// </summary>
        protected void OnRunnerViewClicked(FrontRunnerView view)
        {
            Runner runner;

            if (!leaderViews.TryGetValue(view, out runner))
            {
                return;
            }

            if (WorkingMode == Mode.Selected || WorkingMode == Mode.Selectable)
            {
                selectedRunner = runner;
                WorkingMode = Mode.Selected;
            }
        }

        /// <summary>
        /// Unselectable becomes Selectable. Selectable and Selected both become Unselectable, which
        /// clears the selection. Disabled is left unchanged.
        /// </summary>
        private void SwitchMode()
        {
            if (workingMode == Mode.Disabled)
            {
                return;
            }

            if (WorkingMode == Mode.Unselectable)
            {
                WorkingMode = Mode.Selectable;
            }
            else
            {
                WorkingMode = Mode.Unselectable;
            }
        }

        #endregion call_back

        private void InitLeaders()
        { 
            // Only non-null runners count toward the number of slots.
            int runnersCount = RunnerController.Runners.Count(r => r != null);

            // For example, 6 runners give 3 slots.
            int leadersAmount = CalcLeadrsAmount(runnersCount);

            if (leadersAmount == 0)
            {
                return;
            }
              
            for (int i = 0; i < leadersAmount; i++)
            {
                FrontRunnerView item = Instantiate(frontRunnerPrefab);

                if (leadersContainer != null)
                {
                    // Parents each slot under the container so Reposition's local positions are
                    // measured from the container.
                    item.transform.parent = leadersContainer.transform;
                    item.transform.ResetLocal();
                }
                item.Clicked += OnRunnerViewClicked;

                // Slots start with no runner; UpdateView fills them.
                leaderViews.Add(item, null);
                item.Show();
            }

            if (mainWidget != null)
            {
                // All slots come from one prefab, so the first slot's widget width stands for
                // every slot. The map is not empty here because leadersAmount is at least 2.
                UIWidget lastWidget = leaderViews.First().Key.MainWidjet;

                if (lastWidget != null)
                {
                    leaderViewWidth = lastWidget.width;
                }
                else
                {
                    return;
                }

                // A width of 800 with 3 slots of 200 leaves 200 spare, split into 4 gaps of 50.
                distBetweenFrontRunners = (mainWidget.width - leaderViews.Count * leaderViewWidth) / (leaderViews.Count + 1);
            }
        }

        private void Reposition()
        {
            // Needs at least two slots, the main widget and a measured slot width; otherwise the
            // slots stay where InitLeaders left them.
            if (leaderViews.Count() < 2
                || mainWidget == null
                || leaderViewWidth.Equals(0))
            {
                return;
            }

            for (int i = 0; i < leaderViews.Count; i++)
            {
                FrontRunnerView item = leaderViews.ElementAt(i).Key;
                // With slot width 200 and gap 50, the slots land at x = 50, 300 and 550.
                item.transform.localPosition = new Vector3(leaderViewWidth * i + (i + 1) * distBetweenFrontRunners, 0, 0);
            }
        }

        private void UpdateView()
        {
            float raceDistance;
            // Fetches one value per runner from RunnerController on every refresh.
            IDictionary<Runner, float> runnersDistances = RunnerController.GetRunnersDistances(out raceDistance);

            int viewCount = leaderViews.Count;

            // Clears every assignment first, so the ContainsValue check below only sees runners
            // already placed during this pass.
            for (int i = 0; i < viewCount; i++)
            {
                leaderViews[leaderViews.ElementAt(i).Key] = null;
            }

            // Each slot takes the not-yet-placed runner with the smallest value, so slot 0 gets
            // the smallest. With values A 30, B 10 and C 20 and two slots, slot 0 ends on B, and
            // slot 1 skips B and ends on C. Slots left over once every entry is placed get null.
            for (int i = 0; i < viewCount; i++)
            {
                float runnerDistance = 0;
                Runner runnerFwd = null;

                foreach (var pair in runnersDistances)
                {
                    if (runnerFwd == null || pair.Value < runnerDistance)
                    {
                        if (!leaderViews.ContainsValue(pair.Key))
                        {
                            runnerFwd = pair.Key;
                            runnerDistance = pair.Value;
                        }
                    }
                }

                FrontRunnerView item = leaderViews.ElementAt(i).Key;
                leaderViews[item] = runnerFwd;

                // Outside Selectable and Selected the state is Default. In Selected, the selected
                // runner's slot is CheckedOn and the others are Enable. In Selectable, every slot
                // is Disable.
                item.UpdateView(runnerFwd, true, 
                    (workingMode != Mode.Selected && workingMode != Mode.Selectable) ? 
                    FrontRunnerView.State.Default : (workingMode == Mode.Selected && selectedRunner != null && runnerFwd == selectedRunner) ?
                    FrontRunnerView.State.CheckedOn : (workingMode == Mode.Selected) ? 
                    FrontRunnerView.State.Enable : FrontRunnerView.State.Disable);
            }

            // Unselectable shows only the selectable button. Selectable and Selected show only the
            // unselectable button. Disabled shows neither. The hint is hidden in Unselectable and
            // Disabled.
            switch (workingMode)
            {
                case Mode.Unselectable:
                    {
                        GameObjectHelper.SetActive(selectableModeButton, true);
                        GameObjectHelper.SetActive(unselectableModeButton, false);
                        GameObjectHelper.SetActive(runnerSelectionHintLabel, false);
                    }
                    break;

                case Mode.Selectable:
                    {
                        GameObjectHelper.SetActive(selectableModeButton, false);
                        GameObjectHelper.SetActive(unselectableModeButton, true);

                        if (!wasSelectRunnerHint)
                        {
                            NGUIHelper.SetLabel(runnerSelectionHintLabel, selectRunnerText);
                        
                            // Deactivating first means an already active label goes through
                            // activation again with the new text. It stays hidden when the text is
                            // empty.
                            GameObjectHelper.SetActive(runnerSelectionHintLabel, false);
                            GameObjectHelper.SetActive(runnerSelectionHintLabel, !string.IsNullOrEmpty(selectRunnerText));
                            wasSelectRunnerHint = true;
                        }
                    }
                    break;
                case Mode.Selected:
                    {
                        GameObjectHelper.SetActive(selectableModeButton, false);
                        GameObjectHelper.SetActive(unselectableModeButton, true);
                        if (!wasRunnerSelectedHint)
                        {
                            // The hint text depends on whether the device reports a gyroscope.
                            string text = SystemInfo.supportsGyroscope ? runnerSelectedGyroText : runnerSelectedText;
                            NGUIHelper.SetLabel(runnerSelectionHintLabel, text);
                            GameObjectHelper.SetActive(runnerSelectionHintLabel, false);
                            GameObjectHelper.SetActive(runnerSelectionHintLabel, !string.IsNullOrEmpty(text));
                            wasRunnerSelectedHint = true;
                        }
                    }
                    break;

                default:
                    {
                        GameObjectHelper.SetActive(selectableModeButton, false);
                        GameObjectHelper.SetActive(unselectableModeButton, false);
                        GameObjectHelper.SetActive(runnerSelectionHintLabel, false);
                    }
                    break;
            }
        }

        private void OnRaceStarted()
        {
            if (RunnerController == null || frontRunnerPrefab == null)
            {
                return;
            }

            InitLeaders();

            // No slots exist for fewer than two runners, and then the panel is never shown.
            if (!leaderViews.Any())
            {
                return;
            }

            StartCoroutine(DelayedShow());
        }

        private void OnFirstRunnerFinished()
        {
            // Stops refreshes before hiding; within this class only Show sets raceinProgress
            // again.
            raceinProgress = false;
            Hide();
        }

        private IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(delayBeforeRaceStart);
            Show();
        }

        /// <summary>
        /// Fewer than 2 competitors give 0 slots, 2 to 4 give 2, 5 to 7 give 3, and 8 or more give
        /// 4.
        /// </summary>
        private int CalcLeadrsAmount(int competitorAmount)
        {
            if (competitorAmount < 2)
            {
                return 0;
            }

            if (competitorAmount <= 4)
            {
                return 2;
            }

            if (competitorAmount <= 7)
            {
                return 3;
            }

            return 4;
        }

        private void UpdateRacePositions()
        {
            // Numbers the slots 1, 2, 3 in map order. The numbers stay fixed while UpdateView
            // changes which runner each slot shows.
            for (int i = 0; i < leaderViews.Count; i++)
            {
                FrontRunnerView frontRunnerView = leaderViews.ElementAt(i).Key;
                frontRunnerView.SetPosition(i + 1);
            }
        }

        #region call_to

        public void Show()
        {
            runners = RunnerController.Runners;
            
            if (RunnerController == null
                || runners == null
                || runners.Count() < 2)
            {
                return;
            }

            raceinProgress = true;

            // Layout and slot numbers are set here, not in Update.
            Reposition();
            UpdateRacePositions();

            // If there is at least one runner and every non-null runner has a first-person camera,
            // selection is offered through Unselectable mode. Otherwise the mode stays as it is,
            // Disabled at first, and no buttons appear.
            if (runners.Any(r => r != null) && runners.All(r => r == null || r.HasFirstPersonCamera))
            {
                WorkingMode = Mode.Unselectable;
            }

            GameObjectHelper.SetActive(content, true);
        }

        public void Hide()
        {
            GameObjectHelper.SetActive(content, false);
        }


        #endregion call_to
    }
}
