/*
 * Base class for game views that keep their table data fresh. Start builds the subclass's event
 * sender and routes table changes to OnDataChangedBase, which redraws and schedules the next data
 * request relative to the sender's last load time. A Show before Start is only recorded, and Start
 * replays it; later Show calls schedule a data request after the given delay and redraw. Hide
 * stops both pending coroutines, Free also clears IsInitialized, and regaining application focus
 * forces a throttled refresh.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;
using BelnoRix.Gui;
using UnityLibrary.Network;
using BelnoRix.Tutorial;

namespace BelnoRix.Gui
{
    public abstract class GameViewBase : strange.extensions.mediation.impl.View
    {
        [Inject] public IHPTablesManager Tables { get; set; }
        [Inject] public IDateTimeProvider DateTimeProvider { get; set; }
        [SerializeField]
        protected int dataUpdateInterval = 60;
        [SerializeField] 
        protected string winsTemplate = "{0}/{1}";
        [SerializeField]
        private string winsDescription;

        /// <summary>
        /// Minimum seconds between refreshes triggered by focus.
        /// </summary>
        private float onFocusUpdateInterval = 30f;

        private float lastFocusUpdateTime;

        /// <summary>
        /// Public readiness flag set by subclasses. The separate initialized field below only
        /// records that Start has run.
        /// </summary>
        private bool isInitialized;

        private bool initialized;

        /// <summary>
        /// Set when Show comes before Start; Start then calls Show(0) once and clears it.
        /// </summary>
        private bool showOnStart;

        /// <summary>
        /// Set by Show and cleared by Free; Hide leaves it unchanged.
        /// </summary>
        protected bool isActive;

        private IEnumerator delayedUpdateDataCoroutine;
        private IEnumerator delayedUpdateViewCoroutine;
        public event Action<IRaceInfo> RaceSelected; 
        public event System.Action Initialized;
        protected TableContainer.EventSender eventSender;

        public bool IsInitialized
        {
            get { return isInitialized;}
            protected set
            {
                // Initialized is raised only on a change from false to true. Setting true twice
                // fires once, and Free resets the flag so the next true fires again.
                if (isInitialized != value)
                {
                    isInitialized = value;
                    if (isInitialized)
                    {
                        EmitInitialized();
                    }
                }
            }
        }

        public string WinsDescription { get { return winsDescription; } }

        protected abstract TableContainer.EventSender CreateEventSender();

        public abstract string GetWins(IPlayer player, IHPTablesManager tables);

        protected abstract void DispatchUpdateDataSignal(System.Action onSuccess, System.Action<IHttpError> onError, bool abortable);
        protected abstract void UpdateView();

        protected override void Start()
        {
            base.Start();

            this.Check("winsDescription", winsDescription != null);
            this.Check("winsTemplate", !string.IsNullOrEmpty(winsTemplate));
            if (this.Check("TablesManager", Tables != null))
            {
                eventSender = CreateEventSender();
                eventSender += OnDataChangedBase;
            }
            // Set after the sender is hooked up, so a deferred Show replays with table
            // notifications already in place.
            initialized = true;
            if (showOnStart)
            { 
                Show(0f); 
                showOnStart = false; 
            }
        }

        protected override void OnDestroy()
        {
            if (eventSender != null)
            {
                eventSender.Clear();
            }
            
            base.OnDestroy();
        }

        public virtual void Show(float updateDelay)
        {
            gameObject.SetActive(true);

            isActive = true;

            // Before Start, the request is only recorded; the object is already active, so Start
            // can run and replay it.
            if (!initialized)
            { 
                showOnStart = true; 
                return;
            }
            InitDelayedUpdateRaces(updateDelay, false);
            UpdateView();
        }

        public virtual void Hide()
        {
            // The ref overload of StopCoroutine also nulls the fields, so later scheduling starts
            // fresh.
            StopCoroutine(ref delayedUpdateViewCoroutine);
            StopCoroutine(ref delayedUpdateDataCoroutine);
            gameObject.SetActive(false);
        }
        
        public virtual void Free(bool otherGameActivated)
        {
            Hide();

            IsInitialized = false;

            isActive = false;
        }

        protected void OnRaceSelected(IRaceInfo raceInfo)
        {
            if (raceInfo != null)
            {
                RaceSelected.SendEvent(raceInfo);
            }
        }

        protected virtual void OnDataChanged()
        {
        }

        protected void OnDataChangedBase()
        {
            // Changes that arrive while the view is inactive in the hierarchy are skipped, along
            // with their rescheduling.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            OnDataChanged();

            UpdateView();

            if (dataUpdateInterval > 0)
            {
                // For example, with an interval of 60, a last load at 100 s and now at 130 s, the
                // delay is 30 s. At 170 s the result of -10 is raised to 1 s.
                InitDelayedUpdateRaces(Math.Max(1f, dataUpdateInterval + eventSender.LastLoadTime - Time.realtimeSinceStartup), true);
            }
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // Skipped on focus loss, before Start, and while the tutorial runs.
            if (!focusStatus || !initialized || SimpleTutorialController.isStarted)
            {
                return;
            }

            // Also skipped while the object is inactive and during the first 10 seconds after
            // startup.
            if (!gameObject.activeSelf || Time.realtimeSinceStartup < 10)
            {
                return;
            }

            // Throttle: with a 30 s interval, focus regained at 50 s and again at 70 s refreshes
            // only once.
            if (Time.realtimeSinceStartup - lastFocusUpdateTime < onFocusUpdateInterval)
            {
                return;
            }

            // The scheduled request is replaced by an immediate, non-abortable one. The next table
            // change schedules a new request.
            StopCoroutine(ref delayedUpdateDataCoroutine);

            lastFocusUpdateTime = Time.realtimeSinceStartup;

            DispatchUpdateDataSignal(null, null, false);
        }

        private IEnumerator DelayedUpdateRaces(float delay, bool interaptable)
        {
            yield return new WaitForSeconds(delay);
            // Checked after the wait, since the view may have been hidden in the meantime.
            if (gameObject.activeInHierarchy)
            {
                DispatchUpdateDataSignal(null, null, interaptable);
            }
        }

        private IEnumerator DelayedUpdateView(float delay)
        {
            yield return new WaitForSeconds(delay);
            UpdateView();
        }

        private void InitDelayedUpdateRaces(float delay, bool interaptable)
        {
            StopCoroutine(ref delayedUpdateDataCoroutine);
            delayedUpdateDataCoroutine = DelayedUpdateRaces(delay, interaptable);
            StartCoroutine(delayedUpdateDataCoroutine);
        }

        /// <summary>
        /// Stops only a non-null coroutine and clears the reference, so the same field can be
        /// reused.
        /// </summary>
        protected void StopCoroutine(ref IEnumerator coroutine)
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        private void EmitInitialized()
        {
            Initialized.SendEvent();
        }

        protected void ResetDelayedUpdateView(DateTime minStartTime)
        {
            StopCoroutine(ref delayedUpdateViewCoroutine);
            // MinValue means there is nothing to wait for. A start time 12.5 s ahead redraws after
            // 12.5 s, while a start time already past schedules nothing.
            if (minStartTime != DateTime.MinValue)
            {
                var delayTimeSpan = minStartTime - DateTimeProvider.UtcNow;
                var delaySeconds = (float)delayTimeSpan.TotalSeconds;
                if (delaySeconds >= 0)
                {
                    delayedUpdateViewCoroutine = DelayedUpdateView(delaySeconds);
                    StartCoroutine(delayedUpdateViewCoroutine);
                }
            }
        }

        /// <summary>
        /// Returns IsClosable state also checks if corresponded Race was finished. It decreases time than client should wait responce with race results.
        /// </summary>
        /// <param name="bet">Bet.</param>
        protected bool IsBetClosable(BetRecord.Info bet)
        {
            // A missing bet, a non-closable bet, missing tables or a missing race record all give
            // false.
            if (bet == null || !bet.IsClosable || Tables == null)
            {
                return false;
            }

            var raceInfo = Tables.GetRecord<IRaceInfo>(bet.EventKey);
            if (raceInfo != null)
            {
                if (raceInfo.RaceStatus == RaceStatus.Finished || raceInfo.RaceStatus == RaceStatus.Cancelled)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
