/*
 * A manager over an IFlurryClient handed in through Init, which reports success as a bool. Its
 * tracking calls match the client's, except that isTimed defaults to false, so plain events need
 * only a name.
 */
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace UnityLibrary.Analytics
{
    public interface IFlurryManager : IGuiDebug
    {
        bool IsInitialized { get; }
  
        void TrackAppLaunch();
        void TrackAppExit();

        bool Init(IFlurryClient client);
        void SetUserID(string userID);

        void TrackEvent(string eventName, bool isTimed = false);
        void TrackEvent(string eventName, IDictionary<string, string> eventValues, bool isTimed = false);

        void EndTimedEvent(string eventName);
        void EndTimedEvent(string eventName, IDictionary<string, string> eventValues);
    }
}
