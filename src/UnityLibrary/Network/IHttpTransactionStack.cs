/*
 * Groups keyed HTTP requests into a stack. Add<T> registers a request under a key, and each
 * request tracks its HttpTransactionStackRequestState, value, last error, transaction and
 * callbacks, with Finish taking a success flag. The stack raises Completed, Success, Error and
 * Fail events and marks named groups as abortable or not.
 */
using System;
using System.Collections.Generic;

namespace UnityLibrary.Network
{
    public enum HttpTransactionStackRequestState
    {
        Waiting,
        Completed,
        Failed,
        Success,
        Aborted
    }

    public interface IHttpTransactionStackRequest
    {
        string Key { get; }
        HttpTransactionStackRequestState State { get; }

        T GetValue<T>();

        IHttpError LastError { get; }
        IDownloadTransaction Transaction { get; set; }

        /// <summary>
        /// The response callback receives the value together with an Action&lt;bool&gt;.
        /// </summary>
        Action<T, Action<bool>> GetOnResponceCallback<T>();
        Action GetOnSuccessCallback();
        Action<IHttpError> GetOnErrorCallback();

        void Finish(bool success);
    }

    public interface IHttpTransactionStack
    {
        event Action<IHttpTransactionStack> Completed;

        event Action Success;

        event Action<IHttpError> Error;

        event Action<IHttpError> Fail;

        IHttpTransactionStackRequest Add<T>(string key);

        IHttpTransactionStackRequest GetRequest(string key);

        IEnumerable<IHttpTransactionStackRequest> Requests { get; }

        void SetAbortableGroup(string group, bool abortable);
    }
}
