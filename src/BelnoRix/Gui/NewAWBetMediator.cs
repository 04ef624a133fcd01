/*
 * Runs the window that replaces a lost around-the-world bet, either for free or as an in-app
 * purchase. Show stores the race key, bet IDs and callbacks and then picks a path. If every bet is
 * lost on this race and no free replacement remains, the paid offer is shown with its price.
 * Otherwise the content stays hidden and the free replacement request is sent at once. Both paths
 * dispatch the same arguments, and OnSuccess and OnError here reset the loading indicators before
 * passing the result to the caller's callbacks.
 */
using BelnoRix.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
    public class NewAWBetMediator : InAppBillingMediatorBase, INewAWBetMediator
    {
        [Inject]
        public INewAWBetView NewAWBetView { get; private set; }

        [Inject]
        public IAWData AWData { get; private set; }

        [Inject]
        public BuyNewAWBetSignal BuyNewAWBetSignal { get; private set; }

        [Inject]
        public NewAWBetSignal FreeNewAWBetSignal { get; private set; }

        [Inject]
        public IHPTablesManager Tables { get; private set; }

        [Inject]
        public Constants Constants { get; private set; }

        [Inject]
        public IPlayer Player { get; private set; }

        private ISportEventKey eventKey;

        private IEnumerable<string> betIds;

        private Action onSuccess;

        private Action<string> onError;

        public override void OnRegister()
        {
            // Assigned before base.OnRegister so that the base class works with this view.
            this.InAppBillingViewBase = this.NewAWBetView;
            base.OnRegister();
            this.NewAWBetView.Init(this);
        }

        public void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, Action onSuccess, Action<string> onError)
        {
            if (eventKey == null || bets == null)
            {
                Debug.LogWarningFormat(this, "NewBingoBetMediator : Cannot show eventKey = '{0}', bets = '{1}'", eventKey != null ? eventKey.ToString() : "null", bets != null ? bets.ToString() : "null");
                return;
            }

            this.eventKey = eventKey;
            // Select is lazy, so the IDs are read from bets again whenever betIds is enumerated.
            this.betIds = bets.Select(b => b.Key);
            this.onSuccess = onSuccess;
            this.onError = onError;

            CheckInAppBillingManager();     
            UpdateButtons();

            if (this.NewAWBetView != null)
            {
                // All returns true for an empty sequence, so having no bets while FreeBetReplace
                // is 0 still leads to the paid offer. With FreeBetReplace at 1 or more, or with
                // any bet that is not lost on this race, the free path runs.
                if (bets.All(b => b.BetStatus == BetStatus.Lost && b.IsPlacedOnRace(eventKey, BetType.AroundTheWorld)) && AWData.FreeBetReplace < 1)
                {
                    this.NewAWBetView.IsContentVisible = true;
                    // The price comes from the purchase record named by the configured new-bet
                    // purchase ID.
                    this.NewAWBetView.Price = this.Tables.GetRecord<PurchaseRecord.Info>(Constants.NewAWBetPurchaseId).Price.ToString();
                    this.NewAWBetView.LoadingIndicatorActive = false;
                    this.NewAWBetView.FreeLoadingIndicatorEnabled = false;
                }
                else
                {
                    this.NewAWBetView.IsContentVisible = false;
                    this.ReplaceFree();
                }
            }
        }

        protected override void Buy()
        {
            // Only the purchase indicator is shown while the request goes through the billing
            // controller.
            this.NewAWBetView.LoadingIndicatorActive = true;
            this.NewAWBetView.FreeLoadingIndicatorEnabled = false;

            var args = new NewAWBetSignalArgs(
                eventKey,
                betIds,
                this.OnSuccess,
                this.OnError);

            this.BuyNewAWBetSignal.Dispatch(args, this.InAppBillingController);
        }

        private void ReplaceFree()
        {
            this.NewAWBetView.LoadingIndicatorActive = false;
            // The free path shows its own indicator in place of the purchase one.
            this.NewAWBetView.FreeLoadingIndicatorEnabled = true;

            var args = new NewAWBetSignalArgs(
                    eventKey,
                    betIds,
                    this.OnSuccess,
                    this.OnError);

            this.FreeNewAWBetSignal.Dispatch(args);
        }

        private void OnSuccess()
        {
            this.NewAWBetView.LoadingIndicatorActive = false;
            this.NewAWBetView.FreeLoadingIndicatorEnabled = false;
            EventSender.SendEvent(this.onSuccess);
        }

        private void OnError(string error)
        {
            this.NewAWBetView.LoadingIndicatorActive = false;
            this.NewAWBetView.FreeLoadingIndicatorEnabled = false;
            EventSender.SendEvent(this.onError, error);
        }

        protected override bool CheckCanBuy()
        {
            // Buying is always allowed, so the base class gets no extra condition.
            return true;
        }
    }
}
