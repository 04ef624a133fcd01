/*
 * Displays one jackpot race: an amount that counts up over time, the payoff, won, locked and
 * can-bet states, and a popup that gives the level needed to bet. Show stores the race info and
 * view state and defers to Start if the view has not started yet; UpdateView then fills labels and
 * toggles objects, or hides the view when data is missing. The count runs in a coroutine whose
 * progress is kept per event key in a static dictionary shared by all instances, so a view
 * reopened for the same event resumes the count instead of restarting it. ShowLockInfo opens an
 * InfoPopupView and subscribes once to its Hidden event, and OnDestroy removes that handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
    public class JackpotEventView : View
    {
        [Inject]
        public IPlayer Player { get; set; }

        /// <summary>
        /// Static, so every instance reads and writes the same entries and they outlive any single
        /// view; nothing in this class removes an entry.
        /// </summary>
        private static Dictionary<ISportEventKey, JackpotTimeAmount> displayedJackpotAmounts = new Dictionary<ISportEventKey, JackpotTimeAmount>();

        /// <summary>
        /// One linear counting segment for an event, running from PrevAmount at TimeStamp (real
        /// seconds since startup) toward TargetAmount.
        /// </summary>
        class JackpotTimeAmount
        {
            public float TimeStamp;
            public float PrevAmount;
            public long TargetAmount;
        }

        [SerializeField]
        private List<UILabel> jackpotAmountLabels;

        [SerializeField]
        private UILabel payoffLabel;

        [SerializeField]
		private GameObject showOnJackpotWon;

		[SerializeField]
		private GameObject hideOnJackpotWon;

		[SerializeField]
		private RaceBetsStatusView raceBetsStatusView;

		[SerializeField]
        private string lockInfoTemplate = "From level {0}";

        [SerializeField]
        private List<GameObject> showOnLocked = new List<GameObject>();

        [SerializeField]
        private List<GameObject> hideOnLocked = new List<GameObject>();

        [SerializeField]
        private List<GameObject> showOnCanBet = new List<GameObject>();

		[SerializeField]
		private GameObject showOnShowLockInfo;

		[SerializeField]
		private GameObject hideOnShowLockInfo;

        [SerializeField]
        private Transform showLockInfoTransform;

        [SerializeField]
        private Animation lockAnimation;

        [SerializeField]
        private UnityLibrary.Effects.Effect lockEffect;

        /// <summary>
        /// Seconds a count takes to go from PrevAmount to TargetAmount when it moves faster than
        /// minCounterSpeed.
        /// </summary>
        [SerializeField]
        private float dataUpdateInterval = 32f;

        /// <summary>
        /// Lowest rate, in amount units per second, at which a small difference is counted; smaller
        /// differences finish sooner than dataUpdateInterval.
        /// </summary>
        [SerializeField]
        private float minCounterSpeed = 10f;

        /// <summary>
        /// Fraction of the first amount seen for an event that the count starts from.
        /// </summary>
        [SerializeField]
        private float initialAmountPercentage = 0.8f;

		private Coroutine jackpotAmountCoroutine;

        private bool initialized;
        private bool showOnStart;

        private IRaceInfo raceInfo;
        private RaceView2.ViewState viewState = RaceView2.ViewState.Undefined;
        /// <summary>
        /// Id returned by InfoPopupView.Show for this view's popup; -1 means no popup of ours is
        /// open.
        /// </summary>
        private int showInfoId = -1;
        private bool isInfoPopupViewInitialized;

        protected override void Awake()
        {
            base.Awake();
            this.Check("jackpotAmountLabels", this.jackpotAmountLabels != null && this.jackpotAmountLabels.Any() && this.jackpotAmountLabels.All(l => l != null));
            this.Check("payoffLabel", this.payoffLabel != null);
			this.Check("jackpotWonView", this.showOnJackpotWon != null);
			this.Check("lockInfoTemplate", !string.IsNullOrEmpty(this.lockInfoTemplate));
            this.Check("showOnLocked", this.showOnLocked != null);
            this.Check("hideOnLocked", this.hideOnLocked != null);
            this.Check("showLockInfoTransform", this.showLockInfoTransform != null);
            this.Check("lockAnimation", this.lockAnimation != null);
            this.Check("lockEffect", this.lockEffect != null);
		}

		/// <summary>
		/// Reacts only when the closed popup is the one this view opened, so popups opened by other
		/// callers leave the lock info state alone.
		/// </summary>
		private void OnInfoPopupViewHidden(int id)
        {
            if (!this.gameObject.activeSelf)
            {
                return;
            }

            if (this.showInfoId == id)
            {
                this.showInfoId = -1;
                this.UpdateLockInfoView();
            }
		}

		protected override void Start()
		{
            base.Start();
			this.initialized = true;
			// Completes a Show call that came in before Start, using the race info and state
			// stored at that time.
			if (this.showOnStart)
            {
                this.Show(this.raceInfo, this.viewState);
                this.showOnStart = false;
			}
		}

		void OnPlayerChanged()
        {
            this.UpdateView();
		}

		protected override void OnDestroy()
		{
            // Unsubscribes only if ShowLockInfo subscribed and the popup singleton still exists.
            if (this.isInfoPopupViewInitialized && InfoPopupView.Initialized)
            {
                InfoPopupView.Instance.Hidden -= this.OnInfoPopupViewHidden;
            }
            base.OnDestroy();
		}

        public void Show(IRaceInfo raceInfo, RaceView2.ViewState viewState)
        {
            this.raceInfo = raceInfo;
            this.viewState = viewState;
            this.gameObject.SetActive(true);

            // initialized is set in Start, so a Show call made earlier only records its arguments
            // and sets showOnStart.
            if (!this.initialized)
            {
                this.showOnStart = true;
                return;
            }

            this.UpdateView();
        }

        public void UpdateView()
        {
            if (!this.gameObject.activeSelf)
            {
				return;
			}

            // A null race, a null key or an invalid key hides the view instead of showing stale
            // data.
            if (this.raceInfo != null && this.raceInfo.EventKey != null && this.raceInfo.EventKey.IsValid)
            {
                if (this.raceInfo.JackpotInfo != null)
                {
                    
                    this.StartUpdatingJackpotAmountLabel(this.raceInfo.EventKey, this.raceInfo.JackpotInfo.JackpotAmount);
					
                    this.payoffLabel.SetLabel((float)this.raceInfo.JackpotInfo.Payoff);
                    if (this.raceBetsStatusView != null)
					{
						this.raceBetsStatusView.Show(this.raceInfo, BetType.Lobby, this.viewState);
                    }

                    // The won objects need both the Won state and a positive payoff; a win with
                    // zero payoff keeps the hide-on-won objects visible.
                    var showJackpotWonView = (this.viewState == RaceView2.ViewState.Won && this.raceInfo.JackpotInfo.Payoff > 0);
					GameObjectHelper.SetActive(this.showOnJackpotWon, showJackpotWonView);
					GameObjectHelper.SetActive(this.hideOnJackpotWon, !showJackpotWonView);

                    // With no Player injected the race counts as unlocked.
                    var locked = this.Player != null && this.Player.Level < this.raceInfo.JackpotInfo.MinLevelToBet;
                    foreach (var showOnLocked in this.showOnLocked)
                    {
                        GameObjectHelper.SetActive(showOnLocked, locked);
                    }
                    foreach (var hideOnLocked in this.hideOnLocked)
                    {
                        GameObjectHelper.SetActive(hideOnLocked, !locked);
                    }

                    foreach (var showOnCanBet in this.showOnCanBet)
                    {
                        GameObjectHelper.SetActive(showOnCanBet, this.viewState == RaceView2.ViewState.CanBet);
                    }

                    this.UpdateLockInfoView();
                }
                else
                {
                    Debug.LogWarningFormat(this, "JackpotEventView couldn't find jackpot event '{0}'", this.raceInfo.EventKey.ToString());
                    this.Hide();
                }
            }
            else
            {
                Debug.LogWarning("JackpotEventView failed to show data due to invalid sportEvent");
                this.Hide();
			}
		}
        
        private void UpdateLockInfoView()
        {
            var show = this.showInfoId != -1;
			GameObjectHelper.SetActive(this.showOnShowLockInfo, show);
			GameObjectHelper.SetActive(this.hideOnShowLockInfo, !show);
        }
		
		private void StartUpdatingJackpotAmountLabel(ISportEventKey sportEventKey, long newJackpotAmount)
		{
			// Only one count runs per view; a newer amount replaces the running coroutine, which
			// resumes from the shared dictionary entry.
			if (this.jackpotAmountCoroutine != null)
			{
				this.StopCoroutine(this.jackpotAmountCoroutine);
			}
			this.jackpotAmountCoroutine = this.StartCoroutine(this.DoUpdateJackpotAmountLabel(sportEventKey, newJackpotAmount));
        }

		private IEnumerator DoUpdateJackpotAmountLabel(ISportEventKey sportEventKey, long newJackpotAmount)
        {
            JackpotTimeAmount jackpotAmount;
            // First time an event is seen: the count starts below the real value, e.g. 10000
            // starts at 8000 with the default 0.8.
            if (!displayedJackpotAmounts.TryGetValue(sportEventKey, out jackpotAmount))
            {
                jackpotAmount = new JackpotTimeAmount
                {
                    TimeStamp = Time.realtimeSinceStartup,
                    PrevAmount = newJackpotAmount * this.initialAmountPercentage,
                    TargetAmount = newJackpotAmount,
                };
                displayedJackpotAmounts.Add(sportEventKey, jackpotAmount);
            }
				
			var timeNorm = (Time.realtimeSinceStartup - jackpotAmount.TimeStamp) / this.dataUpdateInterval;
			var deltaAmount = jackpotAmount.TargetAmount - jackpotAmount.PrevAmount;

            // The target changed, so the segment restarts from the value shown now. Example: prev
            // 8000, target 10000, half the interval gone (timeNorm 0.5) gives PrevAmount 9000; a
            // new target of 12000 then gives timeNorm 0 and deltaAmount 3000.
            if (jackpotAmount.TargetAmount != newJackpotAmount)
            {
                jackpotAmount.TimeStamp = Time.realtimeSinceStartup;
                jackpotAmount.PrevAmount = timeNorm >= 1
                    ? jackpotAmount.TargetAmount
                    : jackpotAmount.PrevAmount + (jackpotAmount.TargetAmount - jackpotAmount.PrevAmount) * timeNorm;
                jackpotAmount.TargetAmount = newJackpotAmount;
                
                timeNorm = (Time.realtimeSinceStartup - jackpotAmount.TimeStamp) / this.dataUpdateInterval;
                deltaAmount = jackpotAmount.TargetAmount - jackpotAmount.PrevAmount;
            }

            float currentAmount;
			// If the whole interval has passed, the counting is skipped and the label goes
			// straight to the target.
			if (timeNorm < 1)
			{
				var timeNormEnd = 1f; 
				var counterSpeed = deltaAmount / this.dataUpdateInterval;
				// Fast differences spread over the whole interval: delta 2000 over 32 s is 62.5
				// per second, above 10, so timeNormEnd stays 1. Slow ones count at
				// minCounterSpeed: delta 160 gives 5 per second, so timeNormEnd = 160 / 10 / 32 =
				// 0.5 and the count ends after 16 s. A zero or negative delta gives timeNormEnd of
				// zero or below, so timeNorm is not less than it and the value snaps to the target
				// without dividing by zero.
				if (counterSpeed > this.minCounterSpeed)
                {
                    currentAmount = jackpotAmount.PrevAmount + deltaAmount * timeNorm;
                }
                else
                {
                    timeNormEnd = deltaAmount / this.minCounterSpeed / this.dataUpdateInterval;

					if (timeNorm < timeNormEnd)
                    {
                        currentAmount = jackpotAmount.PrevAmount + deltaAmount * timeNorm / timeNormEnd;
                    }
                    else
                    {
                        currentAmount = jackpotAmount.TargetAmount;
                    }
				}

                // Each frame the value is recomputed from real time rather than stepped, so frame
                // rate and Time.timeScale do not change how long the count takes.
                while (currentAmount < jackpotAmount.TargetAmount)
                {
                    timeNorm = (Time.realtimeSinceStartup - jackpotAmount.TimeStamp) / this.dataUpdateInterval;
					currentAmount = jackpotAmount.PrevAmount + deltaAmount * timeNorm / timeNormEnd;
					this.UpdateJackpotAmountLabels((long)currentAmount);
					yield return null;
				}
			}

			// Sets the exact target at the end, covering counts that overshot on their last frame
			// and skipped loops.
			currentAmount = jackpotAmount.TargetAmount;
			this.UpdateJackpotAmountLabels((long)currentAmount);
        }

        private void UpdateJackpotAmountLabels(long value)
        {
            // All labels get the same string, with no formatting beyond long.ToString.
            var valueString = value.ToString();
			foreach (var label in this.jackpotAmountLabels)
            {
                label.SetLabel(valueString);
			}
		}

		public void Hide()
        {
            // Stops the count coroutine; the shared dictionary keeps its progress for a later
            // Show.
            this.StopAllCoroutines();

			// Closes only this view's own popup, then clears the stored race and state so a later
			// UpdateView hides the view again.
			if (this.showInfoId != -1 && InfoPopupView.Initialized)
            {
				InfoPopupView.Instance.HideFor(this.showInfoId);
            }

			this.showInfoId = -1;
            this.raceInfo = null;
            this.viewState = RaceView2.ViewState.Undefined;

			this.gameObject.SetActive(false);
		}

        public void ShowLockInfo()
        {
            // The popup text needs MinLevelToBet, so it is not shown without jackpot info.
            if (this.raceInfo == null || this.raceInfo.JackpotInfo == null)
            {
                Debug.LogWarning("JackpotEventView failed to show InfoPopupView because race is null or not locked");
                return;
            }

            if (InfoPopupView.Initialized)
            {
                // lockInfoTemplate gets the minimum level as {0}; the popup anchors to
                // showLockInfoTransform, or to this view if that is unset.
                this.showInfoId = InfoPopupView.Instance.Show(
                    string.Format(this.lockInfoTemplate, this.raceInfo.JackpotInfo.MinLevelToBet),
                    this.showLockInfoTransform != null ? this.showLockInfoTransform : this.transform);

                if (this.lockAnimation != null)
                {
                    this.lockAnimation.Play();
                }

                if (this.lockEffect != null)
                {
                    this.lockEffect.Play();
                }

                // The Hidden handler is added once per view lifetime, so repeated calls do not
                // stack handlers.
                if (!this.isInfoPopupViewInitialized)
                {
                    InfoPopupView.Instance.Hidden += this.OnInfoPopupViewHidden;
                    this.isInfoPopupViewInitialized = true;
                }

                this.UpdateLockInfoView();
            }
            else
            {
                Debug.LogWarning("JackpotEventView failed to show InfoPopupView because it is not initialized");
            }
        }
    }
}
