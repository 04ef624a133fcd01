/*
 * A client contract for app tracking that reports launches, a user ID, events with one string
 * value or a string dictionary, and receipts to validate, and draws debug GUI through IGuiDebug.
 */
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace UnityLibrary.Analytics
{
    public interface IAppsFlyerClient : IGuiDebug
    {
        bool IsInitialized { get; }

        /// <summary>
        /// Has a setter, unlike IsInitialized, so logging can be switched on or off at runtime.
        /// </summary>
        bool IsLogEnabled { get; set; }

        void TrackAppLaunch();
        void TrackEvent(string eventName, string eventValue);
        void SetUserID(string userID);

        void TrackEvent(string eventName, IDictionary<string, string> eventValues);
        void ValidateReceipt(string productIdentifier, string price, string currency, string transactionId, Dictionary<string, string> additionalParametes);
    }
}
