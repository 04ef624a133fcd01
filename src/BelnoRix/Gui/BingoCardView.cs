/*
 * Renders one bingo card as a fixed three-by-three grid of race views with a status bar and a
 * collect button. Awake creates nine race views from the prefab under the grid and checks the
 * serialized references, logging warnings for missing ones. The mediator pushes data in through
 * the Races and Summary setters; Summary chooses the status-bar icon and message and the collect
 * button's label and enabled state. Show activates the object and calls the mediator's Show at
 * once if Init already supplied a mediator; otherwise it waits in a coroutine until one arrives.
 * Each frame, Update resizes the grid cells when the widget's size changes. Race clicks and
 * collect clicks are routed back to the mediator.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityLibrary.Additions;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class BingoCardView : strange.extensions.mediation.impl.View, IBingoCardView
    {
        // fixed number of BingoRaceView prefabs placed in the grid
        private const int GridSize = 9;

        //////////////////////////////////////////////////////////////////////
        #region Serialized Members

        [SerializeField]
        private string collectBingoText = "COLLECT BINGO";
        /// <summary>
        /// The three button texts are chosen by the Summary setter: collect-bingo for a winning or
        /// null summary, close-all for a lost-only card, collect-all otherwise.
        /// </summary>
        [SerializeField]
        private string collectCardText = "COLLECT ALL";
        [SerializeField]
        private string closeCardText = "CLOSE ALL";

        [SerializeField]
        private BingoRaceView raceViewsPrefab;
        [SerializeField]
        private UIGrid raceGrid;
        [SerializeField]
        private UILabel cardStatusLabel;
        /// <summary>
        /// Awake expects exactly one mapping per BingoStatusBarState value, each with an icon.
        /// </summary>
        [SerializeField]
        private List<StatusBarStateMapping> statusBarStateMappings;
        [SerializeField]
        private EventButton closeBingoCardButton;
        [SerializeField]
        private UILabel closeBingoCardButtonLabel;
        [SerializeField]
        private GoodLuckLoader goodLuckWindow;
        [SerializeField]
        private Effect addCoinsEffect;
        [SerializeField]
        private UIWidget widget;

        #endregion Serialized Members
        //////////////////////////////////////////////////////////////////////

        private IBingoCardMediator mediator;
        private bool initialized;
        /// <summary>
        /// These hold the last widget size applied to the grid; they start at 0, so the first
        /// Update with a non-zero widget triggers a layout.
        /// </summary>
        private int panelWidth;
        private int panelHeight;

        private List<BingoRaceView> raceViews = new List<BingoRaceView>();

        //////////////////////////////////////////////////////////////////////
        #region Mono Members

        protected override void Awake()
        {
            base.Awake();

            if (this.Check("raceViewsPrefab", raceViewsPrefab != null, LogType.Warning)) {
                // The Races setter later shows race i in view i, so the order of this list is the
                // display order.
                for (int i = 0; i < GridSize; ++i) {
                    var raceView = Instantiate(raceViewsPrefab);
                    raceView.Clicked += OnRaceClicked;
                    // Without a grid, the views are parented directly under this object.
                    raceView.transform.parent = raceGrid != null ? raceGrid.transform : transform;
                    raceView.transform.ResetLocal();
                    raceViews.Add(raceView);
                }
            }

            this.Check("raceGrid", raceGrid != null, LogType.Warning);
            this.Check("cardStatusLabel", cardStatusLabel != null, LogType.Warning);
            // The count must match the number of enum values, and no state may appear twice; for
            // example, with five states, five mappings that repeat one state fail even though the
            // count matches.
            this.Check("statusBarStateMappings",
                 statusBarStateMappings != null
                 && Enum.GetValues(typeof(BingoStatusBarState)).Length == statusBarStateMappings.Count
                 && statusBarStateMappings.All(m => m != null && m.Icon != null && statusBarStateMappings.Count(s => s.StatusBarState == m.StatusBarState) == 1),
                 LogType.Warning);

            if (this.Check("closeBingoCardButton", closeBingoCardButton != null, LogType.Warning)) {
                closeBingoCardButton.Clicked += Collect;
            }

            this.Check("goodLuckWindow", goodLuckWindow != null, LogType.Warning);
            this.Check("addCoinsEffect", addCoinsEffect != null, LogType.Warning);
            this.Check("widget", widget != null, LogType.Warning);
        }

        protected override void OnDestroy()
        {
            // This unhooks the handlers added in Awake from each race view and from the collect
            // button.
            foreach (var raceView in raceViews) {
                raceView.Clicked -= OnRaceClicked;
            }

            if (closeBingoCardButton != null) {
                closeBingoCardButton.Clicked -= Collect;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            UpdateWidgetSize();
        }

        #endregion Mono Members
        //////////////////////////////////////////////////////////////////////
        #region Implementation

        private IEnumerator DelayedCallShow(long bingoCardId)
        {
            // The coroutine polls at the end of every frame until Init supplies a non-null
            // mediator.
            while (!initialized) {
                yield return new WaitForEndOfFrame();
            }

            if (mediator != null) {
                mediator.Show(bingoCardId);
            }
        }
        
        private static BingoStatusBarState GetStatusBarState(IBingoCardSummary cardSummary)
        {
            // The checks run in priority order: lost, cancelled, waiting, can bet, won. For
            // example, a card with a lost race and a waiting bet shows RaceLost.
            if (cardSummary == null) {
                return BingoStatusBarState.Undefined;
            }

            if (cardSummary.HasLostRace) {
                return BingoStatusBarState.RaceLost;
            }

            if (cardSummary.HasCancelledRace) {
                return BingoStatusBarState.RaceCancelled;
            }

            if (cardSummary.HasWaitingBet) {
                return BingoStatusBarState.AwaitingResults;
            }

            if (cardSummary.HasRacesToBetOn) {
                return BingoStatusBarState.PlaceYourBet;
            }

            if (cardSummary.HasWonRace && cardSummary.HasRacesToBetOn == false) {
                return BingoStatusBarState.WonBingo;
            }

            return BingoStatusBarState.Undefined;
        }

        private void UpdateStatusBar(BingoStatusBarState newState)
        {
            StatusBarStateMapping curentMapping = null;
            GameObject curentIcon = null;

            // Each mapping's icon is switched on only when its state matches. A later mapping that
            // shares the matched icon object keeps it on instead of turning it off again.
            foreach (var mapping in statusBarStateMappings) {
                if (mapping != null) {
                    if (mapping.StatusBarState == newState) {
                        curentMapping = mapping;
                        curentIcon = mapping.Icon;
                    }

                    GameObjectHelper.SetActive(mapping.Icon, mapping.StatusBarState == newState || (curentIcon != null && curentIcon == mapping.Icon));
                }
            }

            // The label shows "---" when no mapping matches the state.
            NGUIHelper.SetLabel(cardStatusLabel, curentMapping != null ? curentMapping.Message : "---");
        }

        private void OnRaceClicked(IRaceInfo raceInfo)
        {
            // This forwards a race view's click to RaceSelected subscribers, which include the
            // mediator's handler added in its OnRegister.
            EventSender.SendEvent(RaceSelected, raceInfo);
        }

        private void UpdateWidgetSize()
        {
            if (widget != null) {
                // Relayout happens only when the widget's size differs from the last size applied.
                if (widget.width.Equals(panelWidth) == false || widget.height.Equals(panelHeight) == false) {

                    if (raceGrid != null) {
                        // The square root of 9 is 3, so a 600 by 450 widget gives 200 by 150
                        // cells.
                        var gridSqrt = Mathf.Sqrt(GridSize);
                        raceGrid.cellWidth = widget.width / gridSqrt;
                        raceGrid.cellHeight = widget.height / gridSqrt;
                        raceGrid.Reposition();
                    }

                    foreach (var raceView in raceViews) {
                        if (raceView != null) {
                            var rw = raceView.GetComponent<UIWidget>();

                            if (rw != null) {
                                // Each race widget is floored to whole pixels of the cell size.
                                rw.width = Mathf.FloorToInt(raceGrid.cellWidth);
                                rw.height = Mathf.FloorToInt(raceGrid.cellHeight);
                            }
                        }
                    }

                    panelWidth = widget.width;
                    panelHeight = widget.height;
                }
            }
        }

        #endregion Implementation
        //////////////////////////////////////////////////////////////////////
        #region IBingoCardView

        public event Action<IRaceInfo> RaceSelected;

        void IBingoCardView.Init(IBingoCardMediator mediator)
        {
            this.mediator = mediator;
            // initialized becomes true only with a non-null mediator, and Show depends on it.
            this.initialized = mediator != null;
        }

        public void Show(long bingoCardId)
        {
            gameObject.SetActive(true);
            // The status bar is cleared before the mediator fills in the current summary.
            UpdateStatusBar(BingoStatusBarState.Undefined);

            if (initialized) {
                mediator.Show(bingoCardId);
            } else {
                StartCoroutine(DelayedCallShow(bingoCardId));
            }
        }

        public void Hide()
        {
            if (mediator != null) {
                mediator.Hide();
            }

            UpdateStatusBar(BingoStatusBarState.Undefined);
            gameObject.SetActive(false);
        }

        public void Free()
        {
            // Free hides first, which calls the mediator's Hide, and then lets the mediator reset
            // its winning-card state.
            Hide();

            if (mediator != null) {
                mediator.Free();
            }
        }

        public void Collect()
        {
            // The coin effect plays only when the mediator reports a successful collect.
            if (mediator != null && mediator.Collect() && addCoinsEffect != null) {
                addCoinsEffect.Play();
            }
        }

        IEnumerable<IRaceInfo> IBingoCardView.Races
        {
            set
            {
                // Views beyond the race count get null from ElementAtOrDefault; for example, with
                // 7 races, views 7 and 8 receive null, and a null collection sends null to all
                // nine.
                for (int i = 0; i < raceViews.Count; ++i) {
                    raceViews[i].Show(value != null ? value.ElementAtOrDefault(i) : null);
                }
            }
        }

        IBingoCardSummary      IBingoCardView.Summary
        {
            set
            {
                UpdateStatusBar(GetStatusBarState(value));

                if (closeBingoCardButton != null) {
                    // The button is enabled only when a summary exists and says the card can be
                    // collected.
                    closeBingoCardButton.IsEnabled = value != null && value.CanBeCollected;
                }

                if (closeBingoCardButtonLabel != null) {
                    if (value == null) {
                        closeBingoCardButtonLabel.text = collectBingoText;
                    } else if (value.IsWinning) {
                        closeBingoCardButtonLabel.text = collectBingoText;
                    } else if (value.HasLostRace && value.HasWonRace == false && value.HasCancelledRace == false) {
                        closeBingoCardButtonLabel.text = closeCardText;
                    } else {
                        closeBingoCardButtonLabel.text = collectCardText;
                    }
                }
            }
        }

        void IBingoCardView.SayGoodLuck()
        {
            if (goodLuckWindow != null) {
                goodLuckWindow.Show();
            }
        }

        #endregion IBingoCardView
        //////////////////////////////////////////////////////////////////////
        #region Internal classes

        [Serializable]
        public class StatusBarStateMapping
        {
            /// <summary>
            /// This is the state that this mapping's icon and message represent in UpdateStatusBar.
            /// </summary>
            public BingoStatusBarState StatusBarState;
            public GameObject Icon;
            public string Message;
        }

        #endregion Internal classes
        //////////////////////////////////////////////////////////////////////
    }
}
