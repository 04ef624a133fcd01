/*
 * A client contract for analytics that records app launch and exit, a user ID, and events, each of
 * which may be timed. EndTimedEvent takes the event name, optionally with values, and the client
 * can draw debug GUI.
 */
using System.Collections.Generic;
using UnityLibrary.Debuging;

namespace UnityLibrary.Analytics
{
    public interface IFlurryClient : IGuiDebug
    {
        bool IsInitialized { get; }
        bool IsLogEnabled { get; set; }

        void TrackAppLaunch();
        void TrackAppExit();

        void SetUserID(string userID);

        void TrackEvent(string eventName, bool isTimed);
        void TrackEvent(string eventName, IDictionary<string, string> eventValues, bool isTimed);

        void EndTimedEvent(string eventName);
        void EndTimedEvent(string eventName, IDictionary<string, string> eventValues);
    }
}
