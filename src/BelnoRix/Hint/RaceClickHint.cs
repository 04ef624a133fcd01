/*
 * Popup hint pointing at a race in a regular game's upcoming races list, finished when the player
 * selects a race or clicks the button. The game's Initialized and Updated events re-aim the target
 * at the race view that GetUnclipedRaceView returns. Changes to the enable state re-check
 * registration, which depends on the races list being present.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Hint;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using BelnoRix.Gui;

namespace BelnoRix.Hint
{
    public class RaceClickHint : PopupHintBase
    {
        [SerializeField]
        private RegularGame regularGame;

        private Transform target;

        protected override Transform Target
        {
            get { return target; }
        }

        protected override IPopupHintController Controller
        {
            get { return MonoBehaviourSingletone<HPPopupHintController>.Instance; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (this.Check("regularGame", regularGame != null, LogType.Warning))
            {
                // Initialized and Updated only re-aim the target; they do not re-check
                // registration.
                regularGame.Initialized += UpdateTarget;
                regularGame.Updated += UpdateTarget;
                regularGame.RaceSelected += OnRaceSelected;
            }
        }

        protected override void OnDestroy()
        {
            if (regularGame != null)
            {
                regularGame.Initialized -= UpdateTarget;
                regularGame.Updated -= UpdateTarget;
                regularGame.RaceSelected -= OnRaceSelected;
            }
            base.OnDestroy();
        }

        private void OnEnable()
        {
            UpdateRegistration();
        }

        private void OnDisable()
        {
            UpdateRegistration();
        }

        private void OnRaceSelected(IRaceInfo race)
        {
            // Same finish rule as OnButtonClicked: the hint must be shown, or only registered when
            // finishIfActiveOnly is off.
            if (isActivated || (!finishIfActiveOnly && isRegistered))
                Finish();
        }

        protected override void UpdateRegistration()
        {
            if (!MonoBehaviourSingletone<HPPopupHintController>.Instance.CanHintBeShown(this))
                return;

            // Branches on activation rather than registration: an active hint is dropped when the
            // races list is gone. An inactive one re-aims and tries to register, and TryToRegister
            // returns true at once if it is already registered.
            if (isActivated)
            {
                if (regularGame == null || regularGame.UpcomingRacesView == null)
                    Unregister();
            }
            else
            {
                if (regularGame != null && regularGame.UpcomingRacesView != null)
                {
                    UpdateTarget();
                    TryToRegister();
                }
            }
        }

        private void UpdateTarget()
        {
            if (regularGame != null)
            {
                var racesView = regularGame.UpcomingRacesView;
                var raceView = racesView != null ? racesView.GetUnclipedRaceView() : null;
                // A null target is kept when no race view is found; UpdateView passes it on only
                // while the popup is shown.
                target = raceView != null ? raceView.TargetHint : null;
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
