/*
 * Purchase flow contract built around an IInAppBillingManager. PurchaseProduct starts a buy either
 * by numeric purchase id or by store item id with product name, and ConsumePurchasedProducts takes
 * a map from store item id to payload. Each call hands its payload to a caller-supplied
 * CompletePurchaseDelegate and ends in onSuccess or in onError with a message string.
 */
using System.Collections.Generic;
using UnityLibrary.Billing;

namespace BelnoRix.Gui
{
    /// <summary>
    /// Completion step called with the payload and the IPurchase; its onSuccess takes a bool plus a
    /// callback that itself takes a bool, and onError takes a message.
    /// </summary>
    public delegate void CompletePurchaseDelegate<T>(T productPayload, IPurchase purchase, bool checkPlayerId, bool logoutOnFail, System.Action<bool, System.Action<bool>> onSuccess, System.Action<string> onError);

    public interface IInAppBillingController
    {
        IInAppBillingManager BillingManager { get; }

        void PurchaseProduct<T>(long purchaseId, T productPayload, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completeBuyDelegate, System.Action onSuccess, System.Action<string> onError);
        void PurchaseProduct<T>(string storeItemId, string productName, T productPayload, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completeBuyDelegate, System.Action onSuccess, System.Action<string> onError);
        void ConsumePurchasedProducts<T>(IDictionary<string, T> storeItemIds, bool breakOnCompleteConsumeFail, string notifyNativeCaption, string developerPayload, CompletePurchaseDelegate<T> completeConsumeDelegate, System.Action onSuccess, System.Action<string> onError);
    }
}
