/*
 * Shows either a collect button or a countdown for the player's daily bonus. UpdateView picks the
 * state from the player status and from NextBonusCollectTime compared with the provider's UtcNow.
 * It runs on enable, on application focus and on every Player.Changed. While the bonus is not yet
 * due, it schedules one DelayedUpdate for the remaining time, so the view switches to the button
 * when the countdown ends.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;


namespace BelnoRix.Gui
{
    public class DailyBonusView : strange.extensions.mediation.impl.View
    {
        #region editor fields
        [SerializeField]
        private TimeoutView timeoutView;

        [SerializeField]
        private EventButton collectBonusButton;

        [SerializeField]
        private Effect addCoinsEffect;

        #endregion

        [Inject]
        public IPlayer Player { get; set; }

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }

        protected override void Awake()
        {
            base.Awake();
            this.Check(() => addCoinsEffect != null);
            this.Check(() => timeoutView != null);

            // The click handler is attached only when the button is set; OnDestroy removes it
            // along with the Player.Changed handler.
            if (this.Check(() => collectBonusButton != null))
                collectBonusButton.Clicked += CollectBonus;
        }

        private void CollectBonus()
        {
            Player.CollectBonus(DateTimeProvider);
            if (addCoinsEffect != null)
                addCoinsEffect.Play();
        }

        protected override void Start()
        {
            base.Start();

            this.Check(() => DateTimeProvider != null);

            if (this.Check(() => Player != null))
                Player.Changed += UpdateView;
        }

        protected override void OnDestroy()
        {
            if (Player != null)
                Player.Changed -= UpdateView;

            if (collectBonusButton != null)
                collectBonusButton.Clicked -= CollectBonus;
            base.OnDestroy();
        }

        private void OnEnable()
        {
            UpdateView();
        }

        void OnApplicationFocus()
        {
            UpdateView();
        }

        void UpdateView()
        {
            // Unity cannot start coroutines on an inactive object, so this check also keeps
            // DelayedUpdate from being scheduled while hidden.
            if (Player == null || DateTimeProvider == null || !gameObject.activeInHierarchy)
                return;
            // Cancels any pending DelayedUpdate, so repeated calls leave at most one scheduled
            // recheck.
            StopAllCoroutines();
            // Passengers get neither the button nor the countdown.
            if (Player.PlayerStatus == PlayerStatus.Passenger)
            {
                timeoutView.Hide();
                collectBonusButton.gameObject.SetActive(false);
            }
            else if (Player.NextBonusCollectTime < DateTimeProvider.UtcNow)
            {
                timeoutView.Hide();
                collectBonusButton.gameObject.SetActive(true);
            }
            else
            {
                timeoutView.Show(Player.NextBonusCollectTime);
                collectBonusButton.gameObject.SetActive(false);

                // With 90 seconds left, the view rechecks after 90 seconds; by then UtcNow is past
                // the collect time and the button is shown.
                var delayTime = Convert.ToSingle((this.Player.NextBonusCollectTime - DateTimeProvider.UtcNow).TotalSeconds);
                StartCoroutine(DelayedUpdate(delayTime));
            }
        }

        IEnumerator DelayedUpdate(float delay)
        {
            yield return new WaitForSeconds(delay);
            UpdateView();
        }
    }
}
