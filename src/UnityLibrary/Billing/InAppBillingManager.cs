/*
 * Wraps OpenIAB's static calls and events behind IInAppBillingManager, turning the library's
 * global success and failure events into per-call callbacks. A public call passes Begin, stores
 * its success handler in one of the on* fields, then calls the store. When a store event arrives,
 * Succeed or Fail ends the transaction through End, which clears every stored handler and drops
 * busy, before invoking the caller's callback. onError doubles as the marker of an open
 * transaction: Begin always sets it and End always clears it. TryInit must succeed, signalled by
 * Initialized(true), before any transaction can start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OnePF;
using UnityEngine;

namespace UnityLibrary.Billing
{
    /// <summary>
    /// IInAppBillingManager over OpenIAB. The store answers through OpenIABEventManager on a later
    /// frame; one store transaction runs at a time, and IsBusy is true while it runs. A call made
    /// while busy or before initialization fails at once through its error callback.
    /// </summary>
    public class InAppBillingManager : IInAppBillingManager
    {
        /// <summary>
        /// True only between OpenIAB.init and the first billing supported or not supported event;
        /// it lets TryInit refuse a second connect and lets those handlers ignore events that
        /// arrive at other times.
        /// </summary>
        private bool isInitializing;
        /// <summary>
        /// Success handler for the transaction now running; End clears all of these fields
        /// together.
        /// </summary>
        private Action<Inventory> onInventory;
        private Action<Purchase> onPurchase;
        private Action<Purchase> onConsume;
        private Action<string> onError;

        /// <summary>
        /// Each constructed instance adds its own handlers to OpenIABEventManager's static events,
        /// so every instance hears every store event. The code argument of purchaseFailedEvent is
        /// dropped; only its error text reaches Fail.
        /// </summary>
        public InAppBillingManager()
        {
            OpenIABEventManager.billingSupportedEvent += OnBillingSupported;
            OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupported;
            OpenIABEventManager.queryInventorySucceededEvent += inventory => Succeed(onInventory, inventory);
            OpenIABEventManager.queryInventoryFailedEvent += Fail;
            OpenIABEventManager.purchaseSucceededEvent += purchase => Succeed(onPurchase, purchase);
            OpenIABEventManager.purchaseFailedEvent += (code, error) => Fail(error);
            OpenIABEventManager.consumePurchaseSucceededEvent += purchase => Succeed(onConsume, purchase);
            OpenIABEventManager.consumePurchaseFailedEvent += Fail;
        }

        public event Action<bool> Initialized;
        public event Action<bool> Busy;

        public bool IsInitialized { get; private set; }
        public bool IsBusy { get; private set; }
        public string LastTransactionError { get; private set; }

        /// <summary>
        /// Connects to the store; Initialized reports the outcome. Returns false only when a
        /// connection is already under way.
        /// </summary>
        public bool TryInit()
        {
            if (IsInitialized)
            {
                return true;
            }
            // After a failed connect isInitializing is back to false and IsInitialized stays
            // false, so TryInit can be called again to retry.
            if (isInitializing)
            {
                return false;
            }
            isInitializing = true;
            OpenIAB.init(new Options());
            return true;
        }

        public bool QueryInventory(Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback)
        {
            return QueryInventory((IEnumerable<string>)null, onSuccessCallback, onErrorCallback);
        }

        public bool QueryInventory(string sku, Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback)
        {
            return QueryInventory(new[] { sku }, onSuccessCallback, onErrorCallback);
        }

        /// <summary>
        /// Gives the owned purchases (bought, not yet consumed) among the SKUs, or all of them.
        /// </summary>
        public bool QueryInventory(IEnumerable<string> skuList, Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback)
        {
            if (!Begin(onErrorCallback))
            {
                return false;
            }
            // Set after Begin has raised Busy and before the store call whose answer will invoke
            // it.
            onInventory = inventory =>
            {
                // ToList wraps each owned Purchase in PurchaseInfo once, so the callback gets a
                // finished list rather than a lazy query over the inventory.
                var purchases = inventory.GetAllPurchases().Select(p => (IPurchase)new PurchaseInfo(p)).ToList();
                if (onSuccessCallback != null)
                {
                    onSuccessCallback(purchases);
                }
            };
            OpenIAB.queryInventory(skuList != null ? skuList.ToArray() : null);
            return true;
        }

        public bool PurchaseProduct(string sku, Action onSuccessCallback, Action<string> onErrorCallback)
        {
            // An empty developer payload is sent when none is given.
            return PurchaseProduct(sku, string.Empty, onSuccessCallback, onErrorCallback);
        }

        public bool PurchaseProduct(string sku, string developerPayload, Action onSuccessCallback, Action<string> onErrorCallback)
        {
            if (!Begin(onErrorCallback))
            {
                return false;
            }
            onPurchase = purchase =>
            {
                if (onSuccessCallback != null)
                {
                    onSuccessCallback();
                }
            };
            OpenIAB.purchaseProduct(sku, developerPayload);
            return true;
        }

        /// <summary>
        /// The store consumes a purchase, not a SKU, so the owned purchase is looked up first; both
        /// steps run as one busy transaction.
        /// </summary>
        public bool ConsumeProduct(string sku, Action onSuccessCallback, Action<string> onErrorCallback)
        {
            if (!Begin(onErrorCallback))
            {
                return false;
            }
            // Step one queries the inventory for just this SKU; the handler then picks out the
            // owned purchase to consume.
            onInventory = inventory =>
            {
                var purchase = inventory.GetPurchase(sku);
                if (purchase == null)
                {
                    Fail(string.Format("Item '{0}' is not owned", sku));
                    return;
                }
                // Succeed has already run End before this handler runs, so Busy has fired false.
                // Begin reopens the transaction with the same error callback, and Busy fires true
                // again before consumeProduct is called.
                Begin(onErrorCallback);
                onConsume = p =>
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                };
                OpenIAB.consumeProduct(purchase);
            };
            OpenIAB.queryInventory(new[] { sku });
            return true;
        }

        public void ClearLastTransactionError()
        {
            LastTransactionError = null;
        }

        public bool TestPurchaseProduct(Action onSuccessCallback, Action<string> onErrorCallback)
        {
            // These route OpenIAB's test SKU constants through the normal purchase and consume
            // paths, so they obey the same busy and initialization rules.
            return PurchaseProduct(OpenIAB.TestPurchased, onSuccessCallback, onErrorCallback);
        }

        public bool TestConsumeProduct(Action onSuccessCallback, Action<string> onErrorCallback)
        {
            return ConsumeProduct(OpenIAB.TestPurchased, onSuccessCallback, onErrorCallback);
        }

        public bool TestItemUnavailable(Action onSuccessCallback, Action<string> onErrorCallback)
        {
            return PurchaseProduct(OpenIAB.TestItemUnavailable, onSuccessCallback, onErrorCallback);
        }

        public bool TestPurchaseCanceled(Action onSuccessCallback, Action<string> onErrorCallback)
        {
            return PurchaseProduct(OpenIAB.TestCanceled, onSuccessCallback, onErrorCallback);
        }

        /// <summary>
        /// Ignored unless a TryInit connect is pending, so a repeated supported event cannot raise
        /// Initialized a second time.
        /// </summary>
        private void OnBillingSupported()
        {
            if (!isInitializing)
            {
                return;
            }
            isInitializing = false;
            IsInitialized = true;
            Debug.Log("InAppBillingManager initialized");
            if (Initialized != null)
            {
                Initialized(true);
            }
        }

        private void OnBillingNotSupported(string error)
        {
            if (!isInitializing)
            {
                return;
            }
            isInitializing = false;
            // The init error is kept in LastTransactionError, so callers can read why billing is
            // unavailable after Initialized(false).
            LastTransactionError = error;
            Debug.LogWarningFormat("InAppBillingManager failed to initialize due to error: '{0}'", error);
            if (Initialized != null)
            {
                Initialized(false);
            }
        }

        /// <summary>
        /// Starts a transaction, or reports at once why it cannot start.
        /// </summary>
        private bool Begin(Action<string> onErrorCallback)
        {
            // Example: a call made while a purchase is pending sets LastTransactionError to the
            // busy message, invokes onErrorCallback synchronously and returns false without
            // touching the running transaction.
            string error = null;
            if (!IsInitialized)
            {
                error = "In-App Billing is not initialized";
            }
            else if (IsBusy)
            {
                error = "In-App Billing is busy with another transaction";
            }
            if (error != null)
            {
                LastTransactionError = error;
                if (onErrorCallback != null)
                {
                    onErrorCallback(error);
                }
                return false;
            }
            // A no-op stands in for a null error callback because a non-null onError is what marks
            // a transaction as open for Succeed and Fail.
            onError = onErrorCallback ?? (e => { });
            SetBusy(true);
            return true;
        }

        private void Succeed<T>(Action<T> callback, T result)
        {
            // With no open transaction the event belongs to no call, as with a late or repeated
            // store answer, and it is dropped.
            if (onError == null)
            {
                return;
            }
            // End runs before the callback, so the callback sees IsBusy false and may start the
            // next transaction from inside it.
            End();
            if (callback != null)
            {
                callback(result);
            }
        }

        private void Fail(string error)
        {
            // The callback is captured first because End clears onError.
            var callback = onError;
            if (callback == null)
            {
                return;
            }
            // This text stays until a later failure or ClearLastTransactionError; a success does
            // not clear it.
            LastTransactionError = error;
            End();
            callback(error);
        }

        private void End()
        {
            onError = null;
            onInventory = null;
            onPurchase = null;
            onConsume = null;
            SetBusy(false);
        }

        private void SetBusy(bool busy)
        {
            // Busy is raised only on a real change, so listeners never get two falses or two trues
            // in a row.
            if (IsBusy == busy)
            {
                return;
            }
            IsBusy = busy;
            if (Busy != null)
            {
                Busy(busy);
            }
        }

        /// <summary>
        /// Adapts OpenIAB's Purchase to IPurchase by forwarding each property, so callers need not
        /// reference OnePF types.
        /// </summary>
        private class PurchaseInfo : IPurchase
        {
            private readonly Purchase purchase;

            public PurchaseInfo(Purchase purchase)
            {
                this.purchase = purchase;
            }

            public string Sku { get { return purchase.Sku; } }
            public string DeveloperPayload { get { return purchase.DeveloperPayload; } }
            public string Token { get { return purchase.Token; } }

            public override string ToString()
            {
                return purchase.ToString();
            }
        }
    }
}
