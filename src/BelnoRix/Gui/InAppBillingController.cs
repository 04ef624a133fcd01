/*
 * Runs in-app purchases and the recovery of unconsumed ones by chaining asynchronous callbacks
 * from the injected billing manager, the game's completion delegate and the native dialog signals.
 * A purchase first queries inventory; an item already owned is offered back to the player through
 * a question dialog, otherwise the store purchase is made and inventory is queried again to get
 * the purchase object. Each purchase object is then passed to the completion delegate, and only
 * after it reports back is the product consumed in the store. Failures are logged, may dispatch
 * logout and native notices, and end in the caller's error callback. Purchase records are looked
 * up by id in the injected tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using strange.extensions.injector.api;
using UnityEngine.SceneManagement;
using BelnoRix;
using UnityLibrary.Additions;
using UnityLibrary.Tables;
using UnityLibrary.Billing;

namespace BelnoRix.Gui
{
    /// <summary>
    /// A Strange IoC view whose injected signals and managers are its only shared state. The public
    /// entry points pass caller callbacks down through every nested lambda, so onSuccess or onError
    /// is raised from inside store or dialog callbacks, not when the public method returns.
    /// </summary>
    public class InAppBillingController : strange.extensions.mediation.impl.View, IInAppBillingController
    {
        #region Inject signals

        [Inject]
        public NotifyNativeSignal NotifyNativeSignal { get; set; }

        [Inject]
        public ShowQuestionNativeSignal ShowQuestionNativeSignal { get; set; }
        
        [Inject]
        public LogoutSignal LogoutSignal { get; set; }

        #endregion

        #region Inject objects

        [Inject]
        public IInAppBillingManager InAppBillingManager { get; set; }

        [Inject]
        public IHPTablesManager Tables { get; set; }

        /// <summary>
        /// Explicit interface member that exposes the same injected manager as the BillingManager
        /// property of IInAppBillingController.
        /// </summary>
        IInAppBillingManager IInAppBillingController.BillingManager { get { return InAppBillingManager; } }

        #endregion

        #region Consume methods

        /// <summary>
        /// Recovers purchases still held in the store inventory for the given SKUs, where each
        /// dictionary value is the payload handed to the completion delegate for that SKU. If the
        /// delegate is null it returns without calling either callback. An empty inventory counts
        /// as success because nothing is left to consume.
        /// </summary>
        public void ConsumePurchasedProducts<T>(IDictionary<string, T> storeItemIds, bool breakOnCompleteConsumeFail, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completeConsumeDelegate, Action onSuccess, Action<string> onError )
        {
            if (completeConsumeDelegate == null)
                return;
            else if (storeItemIds == null || !storeItemIds.Any())
            {
                string message = "InAppBillingController failed to try consume products with null IDs";
                Debug.LogWarning(message);
                onError.SendEvent(message);
            }
            else if (!Equals(InAppBillingManager, null))
                InAppBillingManager.QueryInventory(storeItemIds.Keys,
                    (inventory) =>
                    {
                        // A null or empty inventory means there is nothing left to consume, so
                        // this is the success path and not an error.
                        if (inventory == null || !inventory.Any()) //no unconsumed purchases
                            onSuccess.SendEvent();
                        else
                        {
                            Debug.LogWarningFormat("InAppBillingController detected {0} unconsumed purchases: '{1}'", inventory.Count(), string.Join("', '", inventory.Select(p => p.ToString()).ToArray()));

                            // Purchases are kept only when their developer payload is empty or
                            // matches the caller's, so purchases tagged for another payload stay
                            // in inventory. Each kept purchase is mapped to the payload stored
                            // under its Sku in storeItemIds. Recovery runs with player-id checking
                            // on and logout-on-fail off.
                            ApplyPurchases(inventory
                                .Where(r => string.IsNullOrEmpty(r.DeveloperPayload) || r.DeveloperPayload == developerPayload)
                                .ToDictionary(p => p, p => storeItemIds[p.Sku]),
                                breakOnCompleteConsumeFail, true, false, notifyNativeCaption, 
                                completeConsumeDelegate, onSuccess, onError);
                        }
                    },
                    (error) =>
                    {
                        var message = string.Format("InAppBillingController failed to try consume purchases '{0}' due to InAppBillingManager query inventory error: '{1}'",
                            string.Join("', '", storeItemIds.Keys.ToArray()),
                            error);
                        Debug.LogWarning(message);
                        onError.SendEvent(message);
                    });
            else 
            {
                var message = string.Format("InAppBillingController failed to buy purchase '{0}' because InAppBillingManager is null",
                    string.Join("', '", storeItemIds.Keys.ToArray()));
                Debug.LogWarning(message);
                onError.SendEvent(message);
            }

        }

        #endregion

        #region Buy items methods

        /// <summary>
        /// Buys one store item, or first completes an earlier purchase of it that is still in
        /// inventory. A null completion delegate returns silently. Store cancellations are kept out
        /// of the player-facing notice but still reach onError.
        /// </summary>
        public void PurchaseProduct<T>(string storeItemId, string productName, T productPayload, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completePurchaseDelegate, Action onSuccess, Action<string> onError)
        {
            if (completePurchaseDelegate == null)
                return;
            else if (string.IsNullOrEmpty(storeItemId))
            {
                var message = string.Format("InAppBillingController failed to buy product '{0}' with null ID", productName);
                Debug.LogWarning(message);
                onError.SendEvent(message);
            }
            else if (!Equals(InAppBillingManager, null))
                InAppBillingManager.QueryInventory(storeItemId,
                    (inventory) =>
                    {
                        // Any inventory entry for this SKU means an earlier purchase was never
                        // consumed, so no new store purchase is started. Only the first entry is
                        // used.
                        if (inventory != null && inventory.Any()) //is already owned
                        {
                            var purchase = inventory.First();

                            if (ShowQuestionNativeSignal != null)
                            {
                                // An empty or matching developer payload is treated as belonging
                                // to the current player. The dialog only informs the player,
                                // offers a single OK button, and the purchase is applied with
                                // player-id checking on.
                                if (string.IsNullOrEmpty(inventory.FirstOrDefault().DeveloperPayload) || inventory.FirstOrDefault().DeveloperPayload == developerPayload)
                                {
                                    ShowQuestionNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, string.Format("Your last '{0}' buy has not been completed due to a minor technical issue. Attempt to complete it will be repeted now.", productName)), answer =>
                                    {
                                        // Answer 1 applies the purchase; any other answer except
                                        // -1 only logs, and the owned item stays in inventory.
                                        if (answer == 1)
                                            ApplyPurchase(purchase, productName, productPayload, true, false, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                                        else if (answer != -1) //`-1` in case of close window by X button, in this case may be message
                                            Debug.LogWarningFormat("Failed to buy purchase '{0}' because item already owned", productName);
                                    }, () =>
                                    {
                                        // The parameterless callback also applies the purchase,
                                        // with the same arguments as answer 1.
                                        ApplyPurchase(purchase, productName, productPayload, true, false, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                                    }, new[] { "OK" });
                                }
                                else
                                {
                                    // A different developer payload marks the purchase as made
                                    // under another account. The Yes/Cancel dialog asks first, and
                                    // a Yes applies it with player-id checking off, so the
                                    // delegate receives false for checkPlayerId.
                                    ShowQuestionNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, string.Format("Your last '{0}' buy has not been completed due to a minor technical issue for other player account. Do you want to apply it for current player account?", productName)), answer =>
                                    {
                                        if (answer == 1)
                                            ApplyPurchase(purchase, productName, productPayload, false, false, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                                        else if (answer != -1) //`-1` in case of close window by X button, in this case may be message
                                            Debug.LogWarningFormat("Failed to buy purchase '{0}' because item already owned", productName);
                                    }, () =>
                                    {
                                        ApplyPurchase(purchase, productName, productPayload, true, false, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                                    }, new[] { "Yes", "Cancel" });
                                }
                            }
                            else
                            {
                                // Without the question signal the owned purchase cannot be offered
                                // back, so the call fails instead of buying again.
                                var message = string.Format("InAppBillingController failed to buy buy purchase '{0}' because it is already bought but failed show native question window to ask for attemp to apply it",
                                    productName);
                                Debug.LogWarning(message);
                                onError.SendEvent(message);
                            }
                        }
                        else
                            InAppBillingManager.PurchaseProduct(storeItemId, developerPayload, 
                                () => 
                                {
                                    // The store success callback carries no purchase object, so
                                    // the string overload queries inventory again to get it before
                                    // completion. That overload turns logout-on-fail on.
                                    ApplyPurchase(storeItemId, productName, productPayload, true, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                                }, 
                                (error) =>
                                {
                                    var message = string.Format("InAppBillingController failed to buy purchase '{0}' due to InAppBillingManager purchase product error: '{1}'",
                                        productName,
                                        error);
                                    Debug.LogWarning(message);

                                    // Errors containing "User cancel" or "Transaction cancel", and
                                    // empty errors, skip the native notice so a player who backs
                                    // out sees no failure popup. onError is still raised.
                                    if (!string.IsNullOrEmpty(error) && !error.Contains("User cancel") && !error.Contains("Transaction cancel"))
                                        if (NotifyNativeSignal != null)
                                            NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, string.Format("Your '{0}' buy has not been completed: {1}. Please try again.",
                                                productName,
                                                error)));

                                    onError.SendEvent(message);
                                });
                    },
                    (error) =>
                    {
                        // An inventory query failure shows the native notice for any error, unlike
                        // the purchase error path above, which filters cancellations.
                        var message = string.Format("InAppBillingController failed to buy purchase '{0}' due to InAppBillingManager query inventory error: '{1}'",
                            productName,
                            error);
                        Debug.LogWarning(message);

                        if (NotifyNativeSignal != null)
                            NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, string.Format("Your '{0}' buy has not been completed: {1}. Please try again.",
                                productName,
                                error)));

                        onError.SendEvent(message);
                    });
            else
            {
                var message = string.Format("InAppBillingController failed to buy purchase '{0}' because InAppBillingManager is null", productName);
                Debug.LogWarning(message);
                onError.SendEvent(message);
            }
        }

        /// <summary>
        /// Resolves a purchase id to its table record and delegates to the string overload, using
        /// the record's StoreItemId and Name. A missing record fails through onError. A null
        /// delegate returns silently before the table is read.
        /// </summary>
        public void PurchaseProduct<T>(long purchaseId, T productPayload, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completePurchaseDelegate, Action onSuccess, Action<string> onError)
        {
            if (completePurchaseDelegate == null)
                return;
            else
            {
                var purchaseRecord = GetPurchase(purchaseId);
                if (purchaseRecord == null)
                {
                    var message = string.Format("InAppBillingController failed to buy product: cannot get PurchaseRecord with '{0}' ID", purchaseId);
                    Debug.LogWarning(message);
                    onError.SendEvent(message);
                }
                else
                    PurchaseProduct(purchaseRecord.StoreItemId, purchaseRecord.Name, productPayload, notifyNativeCaption, developerPayload, completePurchaseDelegate, onSuccess, onError);
            }
        }

        #endregion

        #region Apply payload methods

        /// <summary>
        /// Queries inventory for the SKU and hands the first entry, or null when none is returned,
        /// to the purchase-object overload with logout-on-fail set to true.
        /// </summary>
        void ApplyPurchase<T>(string storeItemId, string productName, T productPayload, bool checkPlayerId, string notifyNativeCaption, CompletePurchaseDelegate<T> completePurchaseDelegate, Action onSuccess, Action<string> onError )
        {
            InAppBillingManager.QueryInventory(storeItemId,
                (purchases) =>
                {
                    ApplyPurchase(purchases != null && purchases.Any() ? purchases.FirstOrDefault() : null, productName, productPayload, checkPlayerId, true, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                },
                (error) =>
                {
                    // A failed re-query is logged with the product name, or the SKU when the name
                    // is empty. The logout signal is dispatched whenever it is injected,
                    // regardless of any logout flag.
                    Debug.LogWarningFormat("Failed to buy purchase '{0}' due to InAppBillingManager purchase apply error: '{1}'",
                        !string.IsNullOrEmpty(productName) ? productName : storeItemId,
                        error);

                    if (LogoutSignal != null)
                        LogoutSignal.Dispatch();
                         
                    if (NotifyNativeSignal != null)
                        NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption,
                            string.Format("Your '{0}' buy has not been completed: {1}. Please try again.",
                            productName,
                            error)));
                });
        }   

        /// <summary>
        /// Completes a single purchase in two stages: the delegate applies the payload to the game,
        /// then the product is consumed in the store. The delegate's success callback carries
        /// whether the purchase was actually applied, plus a callback that is told whether the
        /// consume went through. onSuccess follows a successful consume; onError follows a delegate
        /// failure or a consume failure.
        /// </summary>
        void ApplyPurchase<T>(IPurchase purchase, string productName, T productPayload, bool checkPlayerId, bool logoutOnFail, string notifyNativeCaption, CompletePurchaseDelegate<T> completePurchaseDelegate, Action onSuccess, Action<string> onError )
        {
            if (completePurchaseDelegate == null)
            {
                var message = string.Format("InAppBillingController failed to apply purchase '{0}' due to CompletePurchaseDelegate is null", !string.IsNullOrEmpty(productName) ? productName : purchase.Sku);
                Debug.LogWarning(message);
                onError.SendEvent(message);
            }
            else
            {
                // The local copy fixes which manager object the consume lambda uses, even if the
                // injected property is set again before the delegate calls back.
                var billingManager = InAppBillingManager;
                completePurchaseDelegate.Invoke(productPayload, purchase, checkPlayerId, logoutOnFail, 
                    (applyed, onConsumeCallback) =>
                    {
                        // Consumption happens only after the delegate reports back. A delegate
                        // failure leaves the product in store inventory, where a later inventory
                        // query or ConsumePurchasedProducts finds it again.
                        billingManager.ConsumeProduct(purchase.Sku,
                            () =>
                            {
                                // applyed false means the delegate found this purchase already
                                // applied. The product is still consumed so it leaves inventory,
                                // and the player is told the buy was applied before.
                                if (!applyed && NotifyNativeSignal != null)
                                 NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, "This buy already have been applied last time. Please try again."));
                                
                                // The delegate's consume callback gets true before the caller's
                                // onSuccess, so game-side state learns of the consume first.
                                onConsumeCallback.SendEvent(true);
                                onSuccess.SendEvent();
                            },
                            (er) =>
                            {
                                var message = string.Format("InAppBillingController failed to consume buy purchase '{0}' due to InAppBillingManager error: '{1}'",
                                    !string.IsNullOrEmpty(productName) ? productName : purchase.Sku,
                                    er);
                                Debug.LogWarning(message);

                                // Logout is dispatched only when logoutOnFail is set, which is
                                // true on the post-purchase re-query path and false on the
                                // recovery and owned-item paths.
                                if (logoutOnFail && LogoutSignal != null)
                                    LogoutSignal.Dispatch();

                                if (NotifyNativeSignal != null)
                                    NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption, 
                                        string.Format("Please bear with us. Due to a minor technical issue '{0}' purchase will be completed soon.", 
                                        !string.IsNullOrEmpty(productName) ? productName : purchase.Sku)));

                                // false tells the delegate the store still holds the product; the
                                // notice promises completion later because the purchase remains in
                                // inventory.
                                onConsumeCallback.SendEvent(false);
                                onError.SendEvent(message);
                            });
                     },
                     (e) =>
                     {
                         // A failure reported by the delegate skips consumption entirely. It logs,
                         // may log out, notifies and raises onError.
                         var message = string.Format("Failed to complete buy of purchase '{0}' due to error: '{1}'", !string.IsNullOrEmpty(productName) ? productName : purchase.Sku, e);
                         Debug.LogWarning(message);

                         if (logoutOnFail && LogoutSignal != null)
                             LogoutSignal.Dispatch();

                         if (NotifyNativeSignal != null)
                             NotifyNativeSignal.Dispatch(new KeyValuePair<string, string>(notifyNativeCaption,
                                 string.Format("Please bear with us. Due to a minor technical issue '{0}' purchase will be completed soon.", 
                                 !string.IsNullOrEmpty(productName) ? productName : purchase.Sku)));

                         onError.SendEvent(message);
                     });
            }
        }

        /// <summary>
        /// Applies purchases one at a time by recursion. Each step applies the first entry, then
        /// recurses on a copy without it, so the next purchase starts only after the previous one's
        /// callbacks fire. For example, with three entries the copies hold two, then one, and the
        /// last success raises onSuccess once. An empty or null dictionary succeeds at once.
        /// </summary>
        void ApplyPurchases<T>(IDictionary<IPurchase, T> purchases, bool breakOnCompleteConsumeFail, bool checkPlayerId, bool logoutOnFail, string notifyNativeCaption, CompletePurchaseDelegate<T> completePurchaseDelegate, Action onSuccess, Action<string> onError )
        {
            if (purchases == null || !purchases.Any())
            {
                onSuccess.SendEvent();
                return;
            }

            var purchase = purchases.FirstOrDefault();
            // A null product name makes messages fall back to the purchase Sku.
            ApplyPurchase(purchase.Key, null, purchase.Value, checkPlayerId, logoutOnFail, notifyNativeCaption, completePurchaseDelegate, 
                () =>
                {
                    // The caller's dictionary is never changed; each step copies it and removes
                    // only the key just handled.
                    if (purchases.Count() > 1)
                    {
                        var newConsumeList = new Dictionary<IPurchase, T>(purchases);
                        newConsumeList.Remove(purchase.Key);
                        ApplyPurchases(newConsumeList, breakOnCompleteConsumeFail, checkPlayerId, logoutOnFail, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                    }
                    else
                        onSuccess.SendEvent();
                },
                (e) =>
                {
                    // With breakOnCompleteConsumeFail set, the first failure ends the chain
                    // through onError. Otherwise failures are skipped, and the chain still ends in
                    // onSuccess: for example, three purchases where the second fails still apply
                    // the third and report success.
                    if (breakOnCompleteConsumeFail)
                        onError.SendEvent(e);
                    else if (purchases.Count() > 1)
                    {
                        var newConsumeList = new Dictionary<IPurchase, T>(purchases);
                        newConsumeList.Remove(purchase.Key);
                        ApplyPurchases(newConsumeList, breakOnCompleteConsumeFail, checkPlayerId, logoutOnFail, notifyNativeCaption, completePurchaseDelegate, onSuccess, onError);
                    }
                    else
                        onSuccess.SendEvent();
                });
        }
        
        #endregion

        #region Tables methods 

        /// <summary>
        /// Returns the table records whose ids are among purchaseIds, or null for null or empty
        /// input. A partial match is logged but still returned. For example, ids 1, 2 and 3 with
        /// records only for 1 and 3 log '2' and return two records. The list is null when Tables is
        /// not injected.
        /// </summary>
        IEnumerable<PurchaseRecord.Info> GetPurchases(IEnumerable<long> purchaseIds)
        {
            if (purchaseIds != null && purchaseIds.Any())
            {
                var purchaseRecords = !Equals(Tables, null) ? Tables.GetRecords<PurchaseRecord.Info>().Where(r => purchaseIds.Contains(r.Id)).ToList() : null;
                // Matching by count assumes purchaseIds holds no duplicates; with duplicates the
                // counts differ even when every id is found.
                if (purchaseRecords == null || !purchaseRecords.Any() || purchaseRecords.Count() != purchaseIds.Count())
                {
                    Debug.LogWarningFormat("InAppBillingController failed to get PurchaseRecords with '{0}' IDs",
                        string.Join("', '", 
                            purchaseIds.Where(id => purchaseRecords == null || purchaseRecords.All(r => r.Id != id)).
                            Select(p => p.ToString()).ToArray()));
                }

                return purchaseRecords;
            }

            return null;
        }

        /// <summary>
        /// Looks up one record by id and returns null when Tables is not injected or the record is
        /// missing, logging a warning in either case so callers only need a null check.
        /// </summary>
        PurchaseRecord.Info GetPurchase(long purchaseId)
        {
            var purchaseRecord = !Equals(Tables, null) ? Tables.GetRecord<PurchaseRecord.Info>(purchaseId) : null;
            if (Equals(purchaseRecord, null))
                Debug.LogWarningFormat("InAppBillingController failed to get PurchaseRecord with '{0}' ID", purchaseId);

            return purchaseRecord;
        }

        #endregion
    }
}
