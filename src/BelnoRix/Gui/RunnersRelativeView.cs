/*
 * Places one marker per non-null runner along a widget, using each runner's value from
 * RunnerController.GetRunnersDistances, so the gaps between runners are visible. Start builds the
 * markers when RaceStarted fires and shows them five seconds later, or builds and shows them at
 * once if the race has already started. Once Show has stored the runner list and set
 * raceinProgress, Update repositions the markers at most every updateInterval. FirstRunnerFinished
 * stops the refresh and hides the content. Markers and runners are matched by their index in the
 * runner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BelnoRix.Gui;

using strange.extensions.mediation.impl;

using UnityEngine;

using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
    public class RunnersRelativeView : View
    {
        [SerializeField] private RunnerRelativeView RunnersRelativePrefab;

        [SerializeField] private UIWidget leadersWidjet;
        [SerializeField] private GameObject content;
        [SerializeField] private Transform leadersContainer;

        /// <summary>
        /// These two values bound the spread shown across the widget. A spread below minHerdDist is
        /// stretched to that size, one up to maxHerdDist is centred at true scale, and anything
        /// larger is scaled to fit the whole width.
        /// </summary>
        [SerializeField] private float minHerdDist = 10;
        [SerializeField] private float maxHerdDist = 40;

        /// <summary>
        /// One marker per non-null runner at build time, matched by index to the runners list in
        /// UpdateView.
        /// </summary>
        private List<RunnerRelativeView> runnerRelativeViews = new List<RunnerRelativeView>();


        private bool raceinProgress;
        private float lastUpdateTime;
        private IList<Runner> runners;
        private float updateInterval = 0.015f;

        private float delayBeforeRaceStart = 5;

        [Inject] public RunnerController RunnerController { get; set; }


        #region mono

        protected override void Awake()
        {
            base.Awake();

            this.Check("leaderViewPrefab", RunnersRelativePrefab != null, LogType.Warning);
            this.Check("leadersWidjet", leadersWidjet != null, LogType.Warning);

            if(this.Check("content", content != null, LogType.Warning))
            {
                content.SetActive(false);
            }

            this.Check("leadersContainer", leadersContainer != null, LogType.Warning);
        }

        protected override void Start()
        {
            base.Start();

            if (this.Check("RunnerController", RunnerController != null, LogType.Warning))
            {
                if (!RunnerController.IsRaceStarted)
                {
                    RunnerController.RaceStarted += OnRaceStarted;
                }
                else
                {
                    // If the race is already running, the markers are built and shown immediately,
                    // without the start delay.
                    InitLeaders();
                    Show();
                }

                RunnerController.FirstRunnerFinished += OnFirstRunnerFinished;
            }
        }

        private void InitLeaders()
        {
            if (RunnerController == null
                || RunnersRelativePrefab == null)
            {
                return;
            }

            int runnersCount = RunnerController.Runners.Count(r => r != null);

            if(runnersCount < 2)
            {
                return;
            }

            // Initial depths follow creation order; UpdateView replaces them once positions are
            // known.
            for (int i = 0; i < runnersCount; i++)
            {
                RunnerRelativeView item = Instantiate(RunnersRelativePrefab);
                item.SetContentDepth(i);

                runnerRelativeViews.Add(item);

                if (leadersContainer != null)
                {
                    item.transform.parent = leadersContainer.transform;
                    item.transform.ResetLocal();
                }
                item.Show();
            }
        }

        private void Update()
        {
            if (!raceinProgress)
            {
                return;
            }

            if (Time.timeSinceLevelLoad - lastUpdateTime < updateInterval)
            {
                return;
            }
            lastUpdateTime = Time.timeSinceLevelLoad;

            UpdateView();
        }

        #endregion mono

        private void UpdateView()
        {
            // runners is set in Show, which also sets raceinProgress, so it is assigned whenever
            // Update reaches this point.
            int runnersAmount = runners.Count;
            float raceDistance;

            IDictionary<Runner, float> runnersDistances = RunnerController.GetRunnersDistances(out raceDistance);
            
            for (int i = 0; i < runnerRelativeViews.Count; i++)
            {
                if (i < runnersAmount)
                {
                    Runner runner = runners.ElementAt(i);

                    // A runner missing from the value map ends the pass, and the later markers
                    // keep their last position.
                    if (!runnersDistances.ContainsKey(runner))
                    {
                        break;
                    }

                    RunnerRelativeView runnerRelativeView = runnerRelativeViews[i];
                    runnerRelativeView.UpdateColoration(runner, true);

                    if(leadersWidjet != null
                        && maxHerdDist > 0)
                    {
                        float multiplier;

                        // When raceDistance exceeds maxHerdDist, values are scaled by raceDistance
                        // alone: a value of 50 with raceDistance 100 gives 0.5 of the width.
                        if (maxHerdDist < raceDistance)
                        {
                            multiplier = runnersDistances[runner] / raceDistance;
                        }
                        else
                        {
                            if(minHerdDist > raceDistance)
                            {
                                // When raceDistance is below minHerdDist, values are stretched to
                                // minHerdDist and centred in a maxHerdDist window. With min 10,
                                // max 40 and raceDistance 5, a value of 0 gives 15/40 = 0.375 and
                                // a value of 5 gives (15 + 10)/40 = 0.625.
                                multiplier = ((maxHerdDist - minHerdDist) / 2 + (runnersDistances[runner]) * minHerdDist / raceDistance) / maxHerdDist;
                            }
                            else
                            {
                                // In between, values keep their own scale and are centred in the
                                // window. With max 40 and raceDistance 20, a value of 0 gives
                                // 10/40 = 0.25 and a value of 20 gives 30/40 = 0.75.
                                multiplier = (((maxHerdDist - raceDistance) / 2 + (runnersDistances[runner])) / maxHerdDist);
                            }
                        }

                        runnerRelativeView.transform.localPosition = new Vector3(multiplier * leadersWidjet.width, 0, 0);
                        // Depth falls as a marker moves right: multiplier 0.25 gives 75 and 0.75
                        // gives 25, so markers further left get the higher panel depth.
                        runnerRelativeView.SetContentDepth(Mathf.RoundToInt((1 - multiplier) * 100));
                    }
                }
                else
                {
                    // Markers beyond the length of the runner list are hidden.
                    runnerRelativeViews[i].Hide();
                }
            }
        }

        private void OnRaceStarted()
        {
            InitLeaders();

            // With fewer than two runners no markers exist, and the view stays hidden.
            if (!runnerRelativeViews.Any())
            {
                return;
            }

            StartCoroutine(DelayedShow());
        }

        private void OnFirstRunnerFinished()
        {
            raceinProgress = false;
            Hide();
        }

        private IEnumerator DelayedShow()
        {
            yield return new WaitForSeconds(delayBeforeRaceStart);
            Show();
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

            GameObjectHelper.SetActive(content, true);
        }

        public void Hide()
        {
            GameObjectHelper.SetActive(content, false);
        }

        #endregion call_to
    }
}
