/*
 * Describes in-app billing. TryInit sets up the manager, and each request then queries owned
 * purchases or buys or consumes a product by SKU. Each request returns a bool and reports back
 * through a success callback or an error callback taking a string. Initialized and Busy pass a
 * bool to listeners, and the Test methods run purchase, consume, unavailable-item and canceled
 * flows.
 */
using System;
using System.Collections.Generic;

namespace UnityLibrary.Billing
{
    /// <summary>
    /// One purchase record as passed to QueryInventory's success callback: SKU, developer payload
    /// and token.
    /// </summary>
    public interface IPurchase
    {
        string Sku { get; }
        string DeveloperPayload { get; }
        string Token { get; }
    }

    public interface IInAppBillingManager
    {
        event Action<bool> Initialized;
        event Action<bool> Busy;

        bool IsInitialized { get; }
        bool IsBusy { get; }

        /// <summary>
        /// Holds the last error text until ClearLastTransactionError is called.
        /// </summary>
        string LastTransactionError { get; }

        bool TryInit();

        bool QueryInventory(Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback);
        /// <summary>
        /// These overloads query with no SKU filter, a list of SKUs, or a single SKU.
        /// </summary>
        bool QueryInventory(IEnumerable<string> skuList, Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback);
        bool QueryInventory(string sku, Action<IEnumerable<IPurchase>> onSuccessCallback, Action<string> onErrorCallback);

        bool PurchaseProduct(string sku, Action onSuccessCallback, Action<string> onErrorCallback);
        bool PurchaseProduct(string sku, string developerPayload, Action onSuccessCallback, Action<string> onErrorCallback);

        bool ConsumeProduct(string sku, Action onSuccessCallback, Action<string> onErrorCallback);

        void ClearLastTransactionError();

        bool TestPurchaseProduct(Action onSuccessCallback, Action<string> onErrorCallback);
        bool TestConsumeProduct(Action onSuccessCallback, Action<string> onErrorCallback);
        bool TestItemUnavailable(Action onSuccessCallback, Action<string> onErrorCallback);
        bool TestPurchaseCanceled(Action onSuccessCallback, Action<string> onErrorCallback);
    }
}
