/*
 * A manager over an IAppsFlyerClient that Init receives, reporting success as a bool. Its other
 * calls mirror the client's launch, user ID, event and receipt methods.
 */
using System.Collections.Generic;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace UnityLibrary.Analytics
{
    public interface IAppsFlyerManager : IGuiDebug
    {
        bool IsInitialized { get; }

        void TrackAppLaunch();

        bool Init(IAppsFlyerClient client);
        void SetUserID(string userID);
        /// <summary>
        /// eventValues defaults to null, so one method covers events with and without values.
        /// </summary>
        void TrackEvent(string eventName, IDictionary<string, string> eventValues = null);
        void ValidateReceipt(string productIdentifier, string price, string currency, string transactionId, Dictionary<string, string> additionalParametes);
    }
}
