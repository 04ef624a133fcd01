/*
 * Mediates the purchase of one extra bingo bet through in-app billing. OnRegister gives the base
 * class the view and then hands itself to the view. Show stores the event key, bet keys and
 * callbacks, refreshes billing state and buttons, and fills in the price from the purchase table.
 * Buy dispatches a purchase signal whose callbacks turn off the loading indicator and forward to
 * the stored callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;


namespace BelnoRix.Gui
{
    public class NewBingoBetMediator : InAppBillingMediatorBase, INewBingoBetMediator
    {
        [Inject] public INewBingoBetView NewBingoBetView { get; private set; }
        [Inject] public BuyNewBingoBetSignal BuyNewBingoBetSignal { get; private set; }
        [Inject] public IHPTablesManager Tables { get; private set; }


        private ISportEventKey eventKey;
        private System.Collections.Generic.IEnumerable<string> betIds;
        private System.Action onSuccess;
        private System.Action<string> onError;


        public override void OnRegister()
        {
            // Assigned first, so it is already set when base.OnRegister runs.
            InAppBillingViewBase = NewBingoBetView;

            base.OnRegister();
            
            NewBingoBetView.Init(this);
        }

        public void Show(ISportEventKey eventKey, IEnumerable<BetRecord.Info> bets, System.Action onSuccess, System.Action<string> onError)
        {
            // A null key or null bet list only logs a warning, and the previous request stays
            // stored.
            if (eventKey == null || bets == null)
            {
                Debug.LogWarningFormat(this, "NewBingoBetMediator : Cannot show eventKey = '{0}', bets = '{1}'", eventKey != null ? eventKey.ToString() : "null", bets != null ? bets.ToString() : "null");
                return;
            }

            this.eventKey = eventKey;

            // This LINQ query is deferred, so the keys are read from bets when the signal's
            // consumer enumerates them, not here.
            this.betIds = bets.Select(b => b.Key);

            this.onSuccess = onSuccess;
            this.onError = onError;

            CheckInAppBillingManager();
            UpdateButtons();
            NewBingoBetView.Price = Tables.GetRecord<PurchaseRecord.Info>(Constants.NewBingoBetPurchaseId).Price.ToString();
        }

        protected override void  Buy()
        {
            var args = new BuyNewBingoBetSignalArgs(eventKey, betIds, OnPurchasingSuccess, OnPurchasingError);

            BuyNewBingoBetSignal.Dispatch(args, InAppBillingController);

            // Turned on after dispatch and turned off by either purchase callback.
            NewBingoBetView.LoadingIndicatorActive = true; 
        }

        private void OnPurchasingSuccess()
        {
            NewBingoBetView.LoadingIndicatorActive = false;
            onSuccess.SendEvent();
        }

        private void OnPurchasingError(string error)
        {
            NewBingoBetView.LoadingIndicatorActive = false;
            onError.SendEvent(error);
        }

        protected override bool CheckCanBuy()
        {
            // Purchases are always allowed.
            return true;
        }
    } 
}
