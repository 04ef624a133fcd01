/*
 * Raises notification events for errors, message payloads as string-to-object dictionaries,
 * registration and unregistration, an int for deleted messages, deep links, URI requests, question
 * answers and memory warnings, and has a settable LogTag.
 */
using System;
using System.Collections.Generic;

namespace UnityLibrary.Notifications
{
    public interface INotificationReceiver
    {
        event Action<string> onError;
        event Action<Dictionary<string, object>> onMessage;
        event Action<string> onRegistered;
        event Action<string> onUnregistered;
        event Action<int> onDeleteMessages;
        event Action<string> onDeepLink;
        event Action<string> onURIRequest;
        event Action<string, int> onQuestionAnswer;
        event Action<string> onReceiveMemoryWarning;

        string LogTag { get; set; }
    }
}
