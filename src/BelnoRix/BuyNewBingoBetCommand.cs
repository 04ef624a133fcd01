/*
 * Buys a new bingo bet through in-app billing and, once the purchase completes, closes the lost
 * bingo bets named in the arguments using the purchase's sku and token. Execute starts the
 * purchase and gives CompletePurchase to the billing controller as the step that finishes it. The
 * command stays retained until the controller reports overall success or error, and these are
 * forwarded to the callbacks in the injected args.
 */
namespace BelnoRix
{
    using System;

    using strange.extensions.command.impl;

    using UnityLibrary.Additions;
    using UnityLibrary.Billing;

    using BelnoRix.Gui;
    using BelnoRix.Networking;

    public class BuyNewBingoBetCommand : Command
    {
        private long purchaseId;

        [Inject]
        public BuyNewBingoBetSignalArgs Args
        {
            get; private set;
        }

        [Inject]
        public IInAppBillingController InAppBillingController
        {
            get; private set;
        }

        [Inject]
        public IPlayer Player
        {
            get; private set;
        }

        [Inject]
        public Constants Constants
        {
            get; private set;
        }

        [Inject]
        public CloseLostBingoBetsSignal CloseLostBingoBetsSignal
        {
            get; private set;
        }

        public override void Execute()
        {
            // A player id of "-1" skips the purchase entirely: the command is not retained and
            // neither Args.OnSuccess nor Args.OnError is sent.
            if (this.Player.Id != "-1")
            {
                purchaseId = 6;
                string developerPayload = "New BINGO Bet";
                string obfuscatedAccountId = this.Player.Id;
                // Retain keeps the command alive after Execute returns; the success and error
                // callbacks below each call Release.
                this.Retain();
                this.InAppBillingController.PurchaseProduct(purchaseId,
                                                            Args.EventKey,
                                                            developerPayload,
                                                            obfuscatedAccountId,
                                                            CompletePurchase,
                                                            () =>
                                                            {
                                                                EventSender.SendEvent(Args.OnSuccess);
                                                                this.Release();
                                                            },
                                                            (e) =>
                                                            {
                                                                EventSender.SendEvent(Args.OnError, e);
                                                                this.Release();
                                                            });
            }
        }

        /// <summary>
        /// The billing controller calls this with the completed purchase. The close request's
        /// success is reported back as onSuccess with true, and its failure as onError with the
        /// error text.
        /// </summary>
        private void CompletePurchase(ISportEventKey eventKey, IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
        {
            CloseLostBetsRequestData requestData = new CloseLostBetsRequestData(eventKey, Args.BetIds, purchase.Sku, purchase.Token, true);
            this.CloseLostBingoBetsSignal.Dispatch(requestData,
                () => EventSender.SendEvent(onSuccess, true, null),
                (e) => EventSender.SendEvent(onError, e.Error));
        }
    }
}
