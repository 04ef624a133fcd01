/*
 * Shows the status of one or more bets as one of five panels: undefined, estimated win, won, lost
 * or cancelled. The public Show(betId, runnerCount) looks the bet up in the injected Tables, wraps
 * it in a list and passes it to the list overload, which stores the bets and activates the object.
 * If Start has not run yet, the stored bets are shown when it does; otherwise UpdateView runs at
 * once. UpdateView picks a state from the bets' statuses, sums estimated payouts through
 * OddsHelper where needed, and switches the panels. Hide deactivates the object and drops the
 * stored bets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
    public class BetStatusView : View
    {
        /// <summary>
        /// One value per panel; Undefined covers an empty bet list and lists whose statuses match
        /// none of the four checked in CurrentViewState.
        /// </summary>
        private enum ViewState
        {
            Undefined = -1,
            EstWin = 0,
            Won,
            Lost,
            Cancelled
        }

        [SerializeField]
        private GameObject undefinedView;

        [SerializeField]
        private CurrencyView estWinView;

        [SerializeField]
        private CurrencyView wonView;

        [SerializeField]
        private GameObject lostView;

        [SerializeField]
        private GameObject cancelledView;

        [Inject]
        public IHPTablesManager Tables { get; set; }

        /// <summary>
        /// Set in Start; until then Show only records the bets and sets showOnStart, which Start
        /// checks to replay the display.
        /// </summary>
        private bool initialized = false;
        private bool showOnStart = false;
        /// <summary>
        /// Passed to OddsHelper for every bet estimate; it is set by the public Show before the
        /// lookup, so a display deferred to Start still uses it.
        /// </summary>
        private int runnerCount;
        private List<long> betIds;
        private List<BetRecord.Info> raceBets;

        protected override void Awake()
        {
            base.Awake();
            this.Check("estWinView", estWinView != null, LogType.Warning);
        }

        protected override void Start()
        {
            base.Start();

            this.Check("Tables", Tables != null, LogType.Warning);

            initialized = true;

            // Replays a Show call that came in before Start, using the bets that call stored.
            if (showOnStart)
            {
                Show(raceBets);
            }
        }

        private void UpdateView()
        {
            // While a parent is inactive nothing is refreshed, and the panels keep their last
            // state until the next Show.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            var state = CurrentViewState();

            // Stays 0 for Undefined, Lost and Cancelled, where no currency view is shown.
            double est = 0;

            switch (state)
            {
                case ViewState.EstWin:
                {
                    if (raceBets != null)
                    {
                        // Every bet is summed here, not only waiting ones: with one Waiting and
                        // one Won bet the state is EstWin and both payouts are added.
                        foreach (var b in raceBets)
                            est += OddsHelper.GetEstimatedPlaceWin(b.WinNumerator, b.WinDenominator, b.PlaceNumerator, b.PlaceDenominator, (float)b.Amount, runnerCount);
                    }
                    break;
                }
                case ViewState.Won:
                {
                    if (raceBets != null)
                    {
                        foreach (var b in raceBets)
                        {
                            // Won is chosen only when no bet is Waiting, so lost or cancelled bets
                            // beside the won ones are skipped and add nothing.
                            if (b.BetStatus != BetStatus.Won)
                                continue;

                            est += OddsHelper.GetEstimatedPlaceWin(b.WinNumerator, b.WinDenominator, b.PlaceNumerator, b.PlaceDenominator, (float)b.Amount, runnerCount);
                        }
                    }
                    break;
                }
                case ViewState.Undefined:
                    break;
                case ViewState.Lost:
                    break;
                case ViewState.Cancelled:
                    break;
            }

            // Each view is shown only in its own state and hidden or deactivated otherwise, so at
            // most one of the five panels is visible.
            if (estWinView != null)
            {
                if (state == ViewState.EstWin)
                    estWinView.Show(est, -1, 1);
                else
                    estWinView.Hide();
            }

            if (wonView != null)
            {
                if (state == ViewState.Won)
                    wonView.Show(est, -1, 1);
                else
                    wonView.Hide();
            }

            GameObjectHelper.SetActive(undefinedView, state == ViewState.Undefined);
            GameObjectHelper.SetActive(lostView, state == ViewState.Lost);
            GameObjectHelper.SetActive(cancelledView, state == ViewState.Cancelled);
        }

        private void Show(IEnumerable<BetRecord.Info> bets)
        {
            // ToList runs a deferred query, such as the Where in the id overload, once, and keeps
            // a list that later state checks can reuse; null becomes an empty list, which shows as
            // Undefined.
            raceBets = bets != null ? bets.ToList() : new List<BetRecord.Info>();
            // Activation comes before the initialized check so Unity can go on to run Start on an
            // object that has not started, and Start then finishes the display.
            gameObject.SetActive(true);

            if (!initialized)
            {
                showOnStart = true;
                return;
            }

            UpdateView();
        }

        private void Show(BetRecord.Info bet)
        {
            // A missing bet becomes an empty list instead of a list holding null.
            Show(bet != null ? new List<BetRecord.Info> { bet } : new List<BetRecord.Info>());
        }

        public void Show(long betId, int runnerCount)
        {
            BetRecord.Info bet = null;
            this.runnerCount = runnerCount;

            if (Tables != null)
            {
                // If the table has no record for this id, the bet stays null and an empty list
                // is shown.
                bet = Tables.GetRecord<BetRecord.Info>(betId);
            }

            Show(bet);
        }

        private void Show(IEnumerable<long> betIds)
        {
            this.betIds = betIds != null ? betIds.ToList() : new List<long>();
            // Keeps the records whose Id is in the stored id list; without Tables the null result
            // becomes an empty list in the overload it calls.
            var bets = Tables != null ? Tables.GetRecords<BetRecord.Info>().Where(b => this.betIds.Contains(b.Id)) : null;

            Show(bets);
        }

        private ViewState CurrentViewState()
        {
            var state = ViewState.Undefined;

            // Checks run in order Waiting, Won, Lost, Cancelled, so the first status present wins:
            // one Won and one Lost bet gives Won.
            if (raceBets.Any())
            {
                if (raceBets.Any(bet => bet.BetStatus == BetStatus.Waiting))
                {
                    state = ViewState.EstWin;
                }
                else if (raceBets.Any(bet => bet.BetStatus == BetStatus.Won))
                {
                    state = ViewState.Won;
                }
                else if (raceBets.Any(bet => bet.BetStatus == BetStatus.Lost))
                {
                    state = ViewState.Lost;
                }
                else if (raceBets.Any(bet => bet.BetStatus == BetStatus.Cancelled))
                {
                    state = ViewState.Cancelled;
                }
            }

            return state;
        }

        public void Hide()
        {
            gameObject.SetActive(false);

            // Both are set to null, so the next Show must supply bets again.
            raceBets = null;
            betIds = null;
        }
    }
}
