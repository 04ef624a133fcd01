/*
 * Groups keyed download requests and reports on them as a whole. Each request moves from Waiting
 * to Completed when its response arrives and it holds the response's continuation. It then moves
 * to Success, or to Failed or Aborted. The stack listens to every request's StateChanged. It
 * raises Completed once all requests hold a response, and Success once all have succeeded. A
 * failure aborts the other requests and raises Fail and Error. Stacks that share an abortable
 * group name are linked through a static map, so registering a newer stack in a group aborts the
 * stack last registered there as abortable.
 */
namespace UnityLibrary.Network
{
    using Additions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class HttpTransactionStack : IHttpTransactionStack
    {
        /// <summary>
        /// Each request is driven by the callbacks it hands out (response, success, error) and by
        /// Abort and Finish from the stack. Its state decides which of those calls still have an
        /// effect.
        /// </summary>
        class Request : IHttpTransactionStackRequest
        {
            /// <summary>
            /// The lock object is static, so responses are serialized across the requests of every
            /// stack, not just one.
            /// </summary>
            static readonly object responseGate = new object();

            /// <summary>
            /// This is the continuation that came with the response. It is held while the request
            /// is Completed and released by Finish or Abort.
            /// </summary>
            System.Action<bool> Callback;
            object Data;

            public event Action<IHttpTransactionStackRequest> StateChanged;

            public Request(string key)
            {
                Key = key;
                State = HttpTransactionStackRequestState.Waiting;
            }

            // IHttpTransactionStackRequest
            public string Key { get; private set; }

            public HttpTransactionStackRequestState State { get; private set; }

            public IHttpError LastError { get; private set; }

            public IDownloadTransaction Transaction { get; set; }

            /// <summary>
            /// Data is returned only in Completed state; after Success, Failed or Aborted this
            /// gives default(T). T must match the type the response was delivered as, or the cast
            /// throws.
            /// </summary>
            public T GetValue<T>()
            {
                if (State != HttpTransactionStackRequestState.Completed)
                    return default(T);
                return (T)Data;
            }

            /// <summary>
            /// The generic method OnResponse&lt;T&gt; is returned through a method group
            /// conversion, so the response type is fixed here by T.
            /// </summary>
            public Action<T, Action<bool>> GetOnResponceCallback<T>()
            {
                return OnResponse;
            }

            public Action GetOnSuccessCallback()
            {
                return OnSuccess;
            }

            public Action<IHttpError> GetOnErrorCallback()
            {
                return new Action<IHttpError>(OnError);
            }

            // side effects
            void OnSuccess()
            {
                // Success is accepted only after a response arrived; a success reported while
                // still Waiting is ignored.
                if (State == HttpTransactionStackRequestState.Completed) {
                    State = HttpTransactionStackRequestState.Success;
                    StateChanged.SendEvent(this);
                }
            }

            void OnError(IHttpError error)
            {
                // Once a request has failed, been aborted or succeeded, later errors are ignored
                // and LastError keeps the first one.
                if (State == HttpTransactionStackRequestState.Waiting || State == HttpTransactionStackRequestState.Completed) {
                    LastError = error;
                    State = HttpTransactionStackRequestState.Failed;
                    StateChanged.SendEvent(this);
                }
            }

            void OnResponse<T>(T data, Action<bool> callback)
            {
                // Responses arrive on pool threads: one at a time, so the last one alone sees the
                // stack completed.
                lock (responseGate) {
                    // Only a Waiting request takes the response. In Failed or Success state the
                    // response is dropped and its continuation is not called here.
                    if (State == HttpTransactionStackRequestState.Waiting) {
                        Data = data;
                        Callback = callback;
                        State = HttpTransactionStackRequestState.Completed;
                        StateChanged.SendEvent(this);
                    } else if (State == HttpTransactionStackRequestState.Aborted) {
                        if (DebugManager.IsDebugMode)
                            Debug.LogFormat("'{0}' transaction aborted", Key);
                        // An aborted request still calls the continuation, with true, so it is not
                        // left pending.
                        callback.SendEvent(true);
                    }
                }
            }

            /// <summary>
            /// Aborting a Completed request releases its held continuation with true. Aborting a
            /// Waiting request clears the download transaction instead. Other states are left
            /// alone.
            /// </summary>
            public void Abort(string message)
            {
                if (State == HttpTransactionStackRequestState.Waiting || State == HttpTransactionStackRequestState.Completed) {
                    var lastState = State;
                    State = HttpTransactionStackRequestState.Aborted;
                    if (lastState == HttpTransactionStackRequestState.Completed) {
                        if (DebugManager.IsDebugMode)
                            Debug.LogFormat("'{0}' transaction aborted due to: '{1}'", Key, message);
                        Callback.SendEvent(true);
                    } else {
                        if (DebugManager.IsDebugMode)
                            Debug.LogFormat("'{0}' transaction aborted due to: '{1}'", Key, message);
                        if (Transaction != null)
                            Transaction.Clear();
                    }
                }
            }

            public void Finish(bool success)
            {
                // Only a request holding a response has a continuation to call; other states make
                // this a no-op. The request stays Completed, so the continuation is taken first: a
                // later Abort (a newer stack of the group) must not commit it again.
                if (State == HttpTransactionStackRequestState.Completed)
                    System.Threading.Interlocked.Exchange(ref Callback, null).SendEvent(success);
            }
        }

        /// <summary>
        /// Requests are keyed by their key, and Add refuses duplicates.
        /// </summary>
        Dictionary<string, Request> stack = new Dictionary<string, Request>();

        class AbortableStackData
        {
            /// <summary>
            /// This counter goes up once for each SetAbortableGroup call on the group and appears
            /// only in the abort message.
            /// </summary>
            public volatile int TransactionNumber;
            public volatile HttpTransactionStack Stack;
        }

        volatile string abortableGroup;
        /// <summary>
        /// This map is static, so it is shared by every stack in the process, keyed by group name.
        /// </summary>
        static volatile Dictionary<string, AbortableStackData> abortableStackDataList = new Dictionary<string, AbortableStackData>();

        // events
        public event Action<IHttpTransactionStack> Completed;

        public event Action Success;

        public event Action<IHttpError> Error;

        public event Action<IHttpError> Fail;

        /// <summary>
        /// For example, the first call for group "g" creates its entry, sets the number to 1 and
        /// finds no earlier stack. A second call sets the number to 2 and aborts stack #1 if it
        /// registered as abortable. A stack registered with abortable false still aborts its
        /// predecessor, but it leaves the slot empty, so the next stack cannot abort it.
        /// </summary>
        public void SetAbortableGroup(string group, bool abortable)
        {
            abortableGroup = group;
            AbortableStackData stackData;
            if (!abortableStackDataList.TryGetValue(abortableGroup, out stackData)) {
                stackData = new AbortableStackData();
                abortableStackDataList.Add(abortableGroup, stackData);
            }
            var transactionId = ++stackData.TransactionNumber;
            var stack = stackData.Stack;
            stackData.Stack = null;
            if (stack != null)        
                stack.Abort(string.Format("Client '{0}' transaction stack #{1} aborted by tranaction stack #{2}", abortableGroup, transactionId - 1, transactionId));
            if (abortable)
                stackData.Stack = this;        
        }

        public IHttpTransactionStackRequest GetRequest(string key)
        {
            Request request;
            return stack.TryGetValue(key, out request) ? request : null;
        }

        public IEnumerable<IHttpTransactionStackRequest> Requests
        {
            get { return stack.Values.Cast<IHttpTransactionStackRequest>(); }
        }

        public IHttpTransactionStackRequest Add<T>(string key)
        {
            // A null or empty key, or a key already present, gives null and adds nothing.
            if (string.IsNullOrEmpty(key) || stack.ContainsKey(key))
                return null;
            
            var request = new Request(key);
            request.StateChanged += OnRequestStateChanged;
            stack.Add(key, request);
            return request;
        }

        void OnRequestStateChanged(IHttpTransactionStackRequest request)
        {
            if (request.State == HttpTransactionStackRequestState.Completed) {                
                // The whole stack is rechecked on each completion, so Completed fires once, from
                // the last request to receive its response.
                if (stack.Values.All(r => r.State == HttpTransactionStackRequestState.Completed))
                    EventSender.SendEvent(Completed, this);
            } else if (request.State == HttpTransactionStackRequestState.Failed) {
                // On a failure the other requests are aborted with the error's text. Those already
                // Completed release their continuations with true through Request.Abort.
                foreach (var r in stack.Values) {
                    if (r != request) {
                        r.Abort(request.LastError != null ? request.LastError.ToString() : "Unknown error");
                    }
                }
                // Fail is skipped when there is no error or its status is OK. Error is raised in
                // every failure case, even with a null error.
                if (request.LastError != null && request.LastError.Status != System.Net.HttpStatusCode.OK)
                    EventSender.SendEvent(Fail, request.LastError);
                EventSender.SendEvent(Error, request.LastError);
            } else if (request.State == HttpTransactionStackRequestState.Success) {
                // Success is raised only when every request has reached Success, so one Aborted or
                // Failed request keeps it from firing.
                if (stack.Values.All(r => r.State == HttpTransactionStackRequestState.Success))
                    EventSender.SendEvent(Success);
            }
        }

        /// <summary>
        /// This is called only from SetAbortableGroup when a newer stack in the same group takes
        /// over.
        /// </summary>
        void Abort(string message)
        {
            // States are read before the abort loop: Error is raised when a request was still
            // Waiting or Completed.
            var aborted = stack.Values.Any(r => r.State == HttpTransactionStackRequestState.Waiting || r.State == HttpTransactionStackRequestState.Completed);
            foreach (var r in stack.Values) {
                r.Abort(message);
            }

            if (aborted)
                EventSender.SendEvent(Error, new HttpError(System.Net.HttpStatusCode.OK, message, null));
        }
    }
}
