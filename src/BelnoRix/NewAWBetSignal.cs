/*
 * Defines the argument bundle and signals for a new AW bet, plus two commands. Both close lost
 * bets through CloseLostAWBetsSignal, refresh data through UpdateAWDataSignal, then credit coins
 * totalled from the bet ids and report through OnSuccess. BuyNewAWBetCommand first runs an in-app
 * purchase and sends its SKU and token with the close request, while NewAWBetCommand sends empty
 * strings instead. Both Retain themselves across the asynchronous callbacks, Release on each
 * success or error path, and do nothing at all when the player id is "-1".
 */
using BelnoRix.Gui;
using System.Collections.Generic;
using System;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using UnityLibrary.Additions;

namespace BelnoRix
{
    /// <summary>
    /// Bundles the event key, the bet ids and the callbacks raised on completion; both commands
    /// receive it by injection.
    /// </summary>
    public class NewAWBetSignalArgs
    {
        public ISportEventKey EventKey;
        public IEnumerable<string> BetIds;
        public Action OnSuccess;
        public Action<string> OnError;

        public NewAWBetSignalArgs(ISportEventKey eventKey, IEnumerable<string> betIds, Action onSuccess, Action<string> onError)
        {
            EventKey = eventKey;
            BetIds = betIds;
            OnSuccess = onSuccess;
            OnError = onError;
        }
    }

    /// <summary>
    /// Carries an event key, bet record infos, and success and error callbacks.
    /// </summary>
    public class ShowNewAWBetSignal : Signal<ISportEventKey, IEnumerable<BetRecord.Info>, Action, Action<string>> { }

    /// <summary>
    /// Its two values match the types of BuyNewAWBetCommand's injected Args and
    /// InAppBillingController.
    /// </summary>
    public class BuyNewAWBetSignal : Signal<NewAWBetSignalArgs, IInAppBillingController> { }
    public class NewAWBetSignal : Signal<NewAWBetSignalArgs> { }

    public class BuyNewAWBetCommand : Command
    {
        [Inject]
        public NewAWBetSignalArgs Args { get; private set; }
        [Inject]
        public IInAppBillingController InAppBillingController { get; private set; }
        [Inject]
        public IPlayer Player { get; private set; }
        [Inject]
        public Constants Constants { get; private set; }
        [Inject]
        public IHPTablesManager Tables { get; private set; }
        [Inject]
        public CloseLostAWBetsSignal CloseLostAWBetsSignal { get; private set; }
        [Inject]
        public UpdateAWDataSignal UpdateAWDataSignal { get; private set; }

        /// <summary>
        /// Product id passed to PurchaseProduct; set in Execute.
        /// </summary>
        private long purchaseId;

        public override void Execute()
        {
            // With id "-1" the command returns without retaining and raises neither callback.
            if (Player.Id != "-1")
            {
                purchaseId = 7L;
                string developerPayload = "New AROUND THE WORLD Bet";
                string playerId = Player.Id;

                // Keeps the command alive until one of the callbacks below calls Release; each
                // path calls it once.
                Retain();

                double betTotalCoins;
                // Only the out total is used; it is rounded to whole coins for the later credit.
                CloseBetsClientCommand.GetTrackBetDataList(Args.BetIds, Tables, out betTotalCoins);
                long coinsAmount = OddsHelper.RoundCoinsToInt(betTotalCoins);

                // After the player id come three handlers: CompletePurchase handles the purchase,
                // the next lambda runs on success, and the last runs on a purchase error.
                InAppBillingController.PurchaseProduct(purchaseId, Args.EventKey, developerPayload, playerId,
                                                       CompletePurchase, () =>
                                                          UpdateAWDataSignal.Dispatch(() =>
                                                                                      {
                                                                                          // A rounded total of zero or less credits nothing;
                                                                                          // otherwise the coins are added and committed as one
                                                                                          // transaction tagged BetsClose.
                                                                                          if (coinsAmount > 0)
                                                                                          {
                                                                                              int coinsTransactionId = Player.AddCoinsTransaction(coinsAmount, PlayerCoinsSource.BetsClose);
                                                                                              Player.CommitAddCoinsTransaction(coinsTransactionId);
                                                                                          }
                                                                                          EventSender.SendEvent(Args.OnSuccess);
                                                                                          Release();
                                                                                      }, e =>
                                                                                      {
                                                                                          // The data refresh failed, so its error text goes to
                                                                                          // OnError.
                                                                                          EventSender.SendEvent(Args.OnError, e.Error);
                                                                                          Release();
                                                                                      },
                                                                                      true),
                                                       e =>
                                                       {
                                                           EventSender.SendEvent(Args.OnError, e);
                                                           Release();
                                                       });
            }
        }

        /// <summary>
        /// Sends the purchase SKU and token with the close request, then reports to the billing
        /// controller: onSuccess with true and null, or onError with the error text.
        /// </summary>
        void CompletePurchase(ISportEventKey eventKey, UnityLibrary.Billing.IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
        {
            var data = new Networking.CloseLostBetsRequestData(eventKey, Args.BetIds, purchase.Sku, purchase.Token, true);
            CloseLostAWBetsSignal.Dispatch(data, () => EventSender.SendEvent(onSuccess, true, null), e => EventSender.SendEvent(onError, e.Error));
        }
    }

    public class NewAWBetCommand : Command
    {
        [Inject]
        public NewAWBetSignalArgs Args { get; private set; }
        [Inject]
        public IPlayer Player { get; private set; }
        [Inject]
        public Constants Constants { get; private set; }
        [Inject]
        public IHPTablesManager Tables { get; private set; }
        [Inject]
        public CloseLostAWBetsSignal CloseLostAWBetsSignal { get; private set; }
        [Inject]
        public UpdateAWDataSignal UpdateAWDataSignal { get; private set; }

        public override void Execute()
        {
            if (Player.Id != "-1")
            {
                Retain();

                // Same request as the purchase path, but with empty SKU and token strings.
                var data = new Networking.CloseLostBetsRequestData(Args.EventKey, Args.BetIds, string.Empty, string.Empty, true);

                double betTotalCoins;
                CloseBetsClientCommand.GetTrackBetDataList(Args.BetIds, Tables, out betTotalCoins);
                long coinsAmount = OddsHelper.RoundCoinsToInt(betTotalCoins);

                // Closes first, then refreshes, then credits and reports; a failure at either step
                // goes to OnError and releases.
                CloseLostAWBetsSignal.Dispatch(data, () => UpdateAWDataSignal.Dispatch(() =>
                                                                                       {
                                                                                           if (coinsAmount > 0)
                                                                                           {
                                                                                               int coinsTransactionId = Player.AddCoinsTransaction(coinsAmount, PlayerCoinsSource.BetsClose);
                                                                                               Player.CommitAddCoinsTransaction(coinsTransactionId);
                                                                                           }
                                                                                           EventSender.SendEvent(Args.OnSuccess);
                                                                                           Release();
                                                                                       }, e =>
                                                                                       {
                                                                                           EventSender.SendEvent(Args.OnError, e.Error);
                                                                                           Release();
                                                                                       },
                                                                                       true),
                                               e =>
                                               {
                                                   EventSender.SendEvent(Args.OnError, e.Error);
                                                   Release();
                                               });
            }
        }
    }
}
