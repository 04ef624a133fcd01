/*
 * Popup hint pointing at a competitor in the race betting view. It is registered with the
 * HPPopupHintController while no bet is placed and unregistered once one is. It follows the view's
 * Shown, RunnerSelected and Closed events and its own enable state. Selecting a runner or clicking
 * the button finishes the hint, which records it as finished through the controller. The target is
 * taken from the competitor view that the betting view returns and is cleared on unregister.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Hint;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using BelnoRix.Gui;
using BelnoRix.Networking;

namespace BelnoRix.Hint
{
    public class CompetitorClickHint : PopupHintBase
    {
        [SerializeField]
        private RaceBettingView raceBettingView;

        private Transform target;

        protected override Transform Target
        {
            get { return target; }
        }

        protected override IPopupHintController Controller
        {
            // Uses the same lobby-bound controller singleton as the other hints.
            get { return MonoBehaviourSingletone<HPPopupHintController>.Instance; }
        }

        protected override void Awake()
        {
            base.Awake();
            // Subscriptions are made only when the view is assigned, and OnDestroy removes the
            // same three.
            if (this.Check("raceBettingView", raceBettingView != null, LogType.Warning))
            {
                raceBettingView.Shown += UpdateRegistration;
                raceBettingView.RunnerSelected += OnRunnerSelected;
                raceBettingView.Closed += OnRaceBettingViewClosed;
            }
        }

        protected override void OnDestroy()
        {
            if (raceBettingView != null)
            {
                raceBettingView.Shown -= UpdateRegistration;
                raceBettingView.RunnerSelected -= OnRunnerSelected;
                raceBettingView.Closed -= OnRaceBettingViewClosed;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Closing the betting view drops the registration, whatever bet data it reports.
        /// </summary>
        private void OnRaceBettingViewClosed(BetRequestData data)
        {
            if (isRegistered)
                Unregister();
        }
            
        /// <summary>
        /// Enabling and disabling both re-check registration, so the hint follows the object's
        /// activity.
        /// </summary>
        private void OnEnable()
        {
            UpdateRegistration();
        }

        private void OnDisable()
        {
            UpdateRegistration();
        }

        private void OnRunnerSelected()
        {
            // Finishes when the hint is shown, or when it is only registered and
            // finishIfActiveOnly is off; in other cases Finish would just log a warning.
            if (isActivated || (!finishIfActiveOnly && isRegistered))
                Finish();
        }

        protected override void UpdateRegistration()
        {
            // Finished hints, or any hint while the controller is disabled, never re-register.
            if (!MonoBehaviourSingletone<HPPopupHintController>.Instance.CanHintBeShown(this))
                return;

            // The target is refreshed before registering, because registering can activate the
            // hint at once through the controller's UpdateHints.
            UpdateTarget();

            if (isRegistered)
            {
                if (raceBettingView == null || raceBettingView.IsBetPlaced)
                    Unregister();
            }
            else
            {
                if (raceBettingView != null && !raceBettingView.IsBetPlaced)
                    TryToRegister();
            }
        }

        private void UpdateTarget()
        {
            if (raceBettingView != null)
            {
                var competitorView = raceBettingView.GetAnyCompetitorViews();
                target = competitorView != null ? competitorView.TargetHint : null;
                UpdateView();
            }
        }

        public override void Activate()
        {
            UpdateTarget();
            base.Activate();
        }

        public void OnButtonClicked()
        {
            if (isActivated || (!finishIfActiveOnly && isRegistered))
                Finish();
        }

        /// <summary>
        /// The target is cleared only when a registration was actually removed.
        /// </summary>
        protected override bool Unregister()
        {
            if (!base.Unregister())
                return false;

            target = null;
            return true;
        }
    }
}
