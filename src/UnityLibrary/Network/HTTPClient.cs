/*
 * Abstract base for an HTTP client that sends GET and POST commands through one of several
 * interchangeable IHttpApi backends, counts requests and traffic, and reports a ClientState. A
 * request starts either in a bound request object or in a DoGet/DoPost/DoAsync* wrapper, passes
 * through Get or Post, which join the base URL and command and call the current backend, and comes
 * back through callbacks that update counters and are queued with EventSender.SendMainThreadEvent.
 * The Do* layers time each phase, check abort numbers, run the response handler, and end in
 * SendEvent. SendEvent logs the outcome, invokes onSuccess or onError, and may call OnFail, which
 * sets the Failed state. Requests that share an abortable group get increasing numbers, so an
 * older response that arrives after a newer request has started is reported as aborted.
 */
namespace UnityLibrary.Network
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using UnityEngine;
    using UnityLibrary.Additions;

    /// <summary>
    /// Subclasses supply AppURL and SetHeaders. The constructor registers the backends and selects
    /// BestHttpApi, so CurrentHttpApi is set before any request can run.
    /// </summary>
    public abstract class HttpClient : IClient
    {
        /// <summary>
        /// Request object bound to a client, created by CreateGetRequest. Get sends the request
        /// with the callbacks and abort settings configured on the object itself.
        /// </summary>
        public interface IHttpGetRequest<TResp> : IHttpRequestData<TResp>
        {
            /// <summary>
            /// The URL is the base to which "/" and the command are appended. The name labels the
            /// request in log messages and errors.
            /// </summary>
            IDownloadTransaction Get(string url, string command, string name);
        }

        /// <summary>
        /// POST counterpart of IHttpGetRequest, created by CreatePostRequest, with the request body
        /// passed to Post.
        /// </summary>
        public interface IHttpPostRequest<TReq, TResp> : IHttpRequestData<TResp>
        {
            IDownloadTransaction Post(string url, string command, string name, TReq data);
        }

        /// <summary>
        /// Settings for one request. They are read when the response arrives, not when the request
        /// is sent.
        /// </summary>
        public interface IHttpRequestData<TResp>
        {
            /// <summary>
            /// Passed unchanged to the backend's Get or Post. Whatever IHttpError it returns is
            /// handled by the backend.
            /// </summary>
            Func<string, IHttpError> OnValidate { get; set; }
            /// <summary>
            /// Receives the deserialized response. Returning false makes the request fail through
            /// OnError. A null handler counts as true.
            /// </summary>
            Func<TResp, bool> OnResponce { get; set; }
            /// <summary>
            /// Takes no data, so the response body has to be consumed in OnResponce.
            /// </summary>
            Action OnSuccess { get; set; }
            /// <summary>
            /// Receives the backend error, an abort error whose status is OK, or a generated error
            /// when OnResponce returned false.
            /// </summary>
            Action<IHttpError> OnError { get; set; }

            /// <summary>
            /// When true, a failure whose status is not OK calls OnFail, which moves the client to
            /// Failed.
            /// </summary>
            bool LogoutOnFail { get; set; }

            /// <summary>
            /// Requests with the same non-empty group get consecutive numbers from
            /// UpdateCurrentTransaction. A request with a group bumps the number even when
            /// Abortable is false, so it still supersedes earlier abortable requests in that group.
            /// </summary>
            string AbortableGroup { get; set; }
            /// <summary>
            /// Only abortable requests compare their number with the group's current one when they
            /// complete.
            /// </summary>
            bool Abortable { get; set; }
        }

        /// <summary>
        /// Plain property bag returned by CreateRequestData and filled in by the DoGet/DoPost
        /// overloads.
        /// </summary>
        private class HttpRequestData<TResp> : IHttpRequestData<TResp>
        {
            public HttpRequestData()
            {
            }

            public Func<string, IHttpError> OnValidate { get; set; }
            public Func<TResp, bool> OnResponce { get; set; }
            public Action OnSuccess { get; set; }
            public Action<IHttpError> OnError { get; set; }
            public bool LogoutOnFail { get; set; }
            public string AbortableGroup { get; set; }
            public bool Abortable { get; set; }
        }

        /// <summary>
        /// Passes itself to DoPost as the request data. The lambdas in DoPost read OnResponce,
        /// OnSuccess and the other properties when the response arrives, so changes made after Post
        /// still affect a request in flight.
        /// </summary>
        private class HttpPostRequest<TReq, TResp> : HttpRequestData<TResp>, IHttpPostRequest<TReq, TResp>
        {
            private HttpClient client;

            public HttpPostRequest(HttpClient client)
            {
                this.client = client;
            }

            public IDownloadTransaction Post(string url, string command, string name, TReq data)
            {
                // DoPost is virtual, so a subclass override also handles posts made through
                // request objects.
                return client.DoPost<TReq, TResp>(url, command, name, data, this);
            }
        }

        /// <summary>
        /// The class constraint matches DoGet&lt;T&gt; and Get&lt;T&gt;, which both require a
        /// reference type.
        /// </summary>
        private class HttpGetRequest<TResp> : HttpRequestData<TResp>, IHttpGetRequest<TResp>
            where TResp : class
        {
            private HttpClient client;

            public HttpGetRequest(HttpClient client)
            {
                this.client = client;
            }

            public IDownloadTransaction Get(string url, string command, string name)
            {
                return client.DoGet<TResp>(url, command, name, this);
            }
        }

        /// <summary>
        /// Per-group state: the number of the most recently started request, and a transaction
        /// reference. When a newer request starts, that reference is taken out, nulled and cleared.
        /// </summary>
        private class AbortableTransactionsData
        {
            /// <summary>
            /// Starts at 0 and is pre-incremented, so the first request in a group gets number 1.
            /// </summary>
            public volatile int TransactionNumber;
            public volatile IDownloadTransaction Transaction;
        }

        /// <summary>
        /// These timeouts are copied into each of the three backends in the constructor.
        /// </summary>
        protected const int MaxRequestTimeOut = 6500;
        protected const int MaxConnectTimeOut = 20000;
        protected const int MaxLoginTimeOut = 20000;

        /// <summary>
        /// Incremented in Get and Post before the backend call, and decremented in OnCommandSuccess
        /// or OnCommandFailed when the call completes.
        /// </summary>
        protected int pendingRequestCount = 0;
        protected int successfulRequestCount = 0;
        protected int failedRequestCount = 0;

        protected bool isUsed = false;

        /// <summary>
        /// Byte totals are added only on the success path of Get and Post, and only when the
        /// transaction reference was already assigned. DataLengthToString can format them.
        /// </summary>
        protected ulong bytesDownloaded = 0;
        protected ulong bytesUploaded = 0;

        /// <summary>
        /// Makes InitHttpApi do its work at most once per client.
        /// </summary>
        private bool isHttpApiInitialized = false;

        protected long serverConstantsVersion = -1;

        /// <summary>
        /// Index into httpApiList. It is -1 until the constructor's SetHttpApi call, and
        /// CurrentHttpApi returns null for any out-of-range value.
        /// </summary>
        protected int currentHttpApiIndex = -1;

        /// <summary>
        /// Within this class only OnFail writes this, setting it false when it sees a 500 or 503
        /// error.
        /// </summary>
        protected bool serverAvailable = true;

        /// <summary>
        /// Registration order matters: SetHttpApi picks the first registered instance that matches
        /// the requested type.
        /// </summary>
        private List<IHttpApi> httpApiList = new List<IHttpApi>();

        /// <summary>
        /// Keyed by abortable group name. Entries are added on first use and never removed here.
        /// </summary>
        private volatile Dictionary<string, AbortableTransactionsData> abortableTransactionsDataList = new Dictionary<string, AbortableTransactionsData>();

        /// <summary>
        /// Raised through EventSender after OnStateChanged has run.
        /// </summary>
        public event Action<ClientState> StateChanged;

        public bool IsUsed
        {
            get
            {
                return isUsed;
            }
        }

        private ClientState state;
        /// <summary>
        /// The setter acts only on a real change, so setting the same state twice runs no hook and
        /// raises no event.
        /// </summary>
        public ClientState State
        {
            get
            {
                return state;
            }

            protected set
            {
                if (state != value)
                {
                    state = value;

                    // Runs before StateChanged, so a subclass hook sees the new state before
                    // outside listeners do.
                    OnStateChanged();

                    EventSender.SendEvent(StateChanged, state);
                }
            }
        }

        protected virtual void OnStateChanged()
        {
        }

        /// <summary>
        /// Becomes true once OnFail has seen a 500 or 503 error, whether from the status code or
        /// from the message text.
        /// </summary>
        public bool IsServeUnavailable
        {
            get
            {
                return !serverAvailable;
            }
        }

        /// <summary>
        /// Registers three backends with the shared timeouts, then selects BestHttpApi. No API is
        /// current yet, so SetHttpApi logs no switch and only attaches SetHeaders as the header
        /// source.
        /// </summary>
        protected HttpClient()
        {
            httpApiList.Add(new BestHttpApi { MaxRequestTimeOut = MaxRequestTimeOut, MaxConnectTimeOut = MaxConnectTimeOut, MaxLoginTimeOut = MaxLoginTimeOut });
            httpApiList.Add(new HttpApi { MaxRequestTimeOut = MaxRequestTimeOut, MaxConnectTimeOut = MaxConnectTimeOut, MaxLoginTimeOut = MaxLoginTimeOut });
            httpApiList.Add(new WWWApi { MaxRequestTimeOut = MaxRequestTimeOut, MaxConnectTimeOut = MaxConnectTimeOut, MaxLoginTimeOut = MaxLoginTimeOut });

            SetHttpApi<BestHttpApi>();
        }

        /// <summary>
        /// Logs a warning only if the client was Connected or Connecting, marks the server
        /// unavailable on 500 or 503 errors, and then sets Failed in every case, including a null
        /// error. SendEvent calls it only for failures whose status is not OK and only when
        /// logoutOnFail is true.
        /// </summary>
        protected virtual void OnFail(IHttpError error)
        {
            if ((State == ClientState.Connected) || (State == ClientState.Connecting))
            {
                if (error != null)
                {
                    Debug.LogWarning(string.Format("Client connection terminated due to error [{0}]: {1}", error.Status, error.Error));
                }
                else
                {
                    Debug.LogWarning("Client connection terminated due to error");
                }
            }

            if (error != null)
            {
                // The text check catches errors whose Status is neither 500 nor 503 but whose
                // message contains "(503) Service Unavailable" or "(500) Internal Server Error".
                if ((((int)error.Status) == 500) || (((int)error.Status) == 503) ||
                    (!string.IsNullOrEmpty(error.Error) && (error.Error.Contains("(503) Service Unavailable") || error.Error.Contains("(500) Internal Server Error"))))
                {
                    serverAvailable = false;
                }
            }

            State = ClientState.Failed;
        }

        /// <summary>
        /// Formats a byte count with one decimal place in MB from 10 MB upward, in KB from 1 KB
        /// upward, and in raw bytes below that. For example, 15,000,000 bytes gives 15000000 /
        /// 104857.6 ≈ 143.05, rounded to 143, shown as "14.3MB". 5,242,880 bytes is below the MB
        /// threshold and shows as "5120KB", 1536 bytes shows as "1.5KB", and 512 bytes shows as
        /// "512B".
        /// </summary>
        protected static string DataLengthToString(ulong dataLength)
        {
            if (dataLength >= 10 * 1024 * 1024)
            {
                return string.Format("{0}MB", Mathf.RoundToInt((float)dataLength / (1024 * 1024 / 10.0f)) / 10.0f);
            }
            else
            {
                if (dataLength >= 1 * 1024)
                {
                    return string.Format("{0}KB", Mathf.RoundToInt((float)dataLength / (1024 / 10.0f)) / 10.0f);
                }
                else
                {
                    return string.Format("{0}B", dataLength);
                }
            }
        }

        /// <summary>
        /// Returns null, rather than throwing, when no backend is selected. Get and Post check for
        /// this and report an error.
        /// </summary>
        protected IHttpApi CurrentHttpApi
        {
            get
            {
                if ((currentHttpApiIndex < 0) || (currentHttpApiIndex >= httpApiList.Count))
                {
                    return null;
                }

                return httpApiList[currentHttpApiIndex];
            }
        }

        /// <summary>
        /// Attaches SetHeaders to whichever backend is current. The flag is set even when there is
        /// none, so later calls do nothing. SetHttpApi calls this only when WWWApi is requested,
        /// before the switch takes place.
        /// </summary>
        protected void InitHttpApi()
        {
            if (isHttpApiInitialized)
            {
                return;
            }

            if (CurrentHttpApi != null)
            {
                CurrentHttpApi.SetGetHeadersHandler(SetHeaders);
            }

            isHttpApiInitialized = true;
        }

        /// <summary>
        /// Base used by the overloads that take no URL. Get and Post append "/" and the command, so
        /// "base" and "login" become "base/login".
        /// </summary>
        protected abstract string AppURL { get; }
        /// <summary>
        /// Handed to the current backend as its header callback and asked for headers by HTTP
        /// method. SetHttpApi moves it from one backend to another when switching.
        /// </summary>
        protected abstract IDictionary<string, string> SetHeaders(HttpMethodType methodType);

        /// <summary>
        /// Same as the overload below, using AppURL as the base.
        /// </summary>
        protected IDownloadTransaction Get<T>(string command, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
            where T : class
        {
            return Get<T>(AppURL, command, onValidate, onSuccess, onError);
        }

        /// <summary>
        /// With no backend, logs a warning, sends onError with a new HttpError, and returns null,
        /// so callers must accept a null transaction. Otherwise it counts the request as pending
        /// and returns the backend's transaction.
        /// </summary>
        protected IDownloadTransaction Get<T>(string url, string command, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
            where T : class
        {
            if (CurrentHttpApi == null)
            {
                var errorMessage = string.Format("Client GET request '{0}' failed due to IHttpApi is null", command);

                Debug.LogWarning(errorMessage);

                EventSender.SendEvent(onError, (IHttpError)new HttpError(errorMessage));

                return null;
            }

            EventSender.InitMainThreadEvents();

            // Incremented before the backend call, so the count stays balanced even if a callback
            // fires before Get returns.
            pendingRequestCount++;

            // Declared before the call so the success lambda can capture it. If the backend
            // completes synchronously, it is still null inside the lambda, which is why bytes are
            // added only when it is non-null.
            IDownloadTransaction transaction = null;

            transaction = CurrentHttpApi.Get<T>(url + "/" + command, onValidate,
                (data) =>
                {
                    // Update downloaded and uploaded bytes length
                    if (transaction != null)
                    {
                        bytesDownloaded += transaction.BytesDownloaded;
                        bytesUploaded += transaction.BytesUploaded;
                    }

                    // Counts a success and queues onSuccess with the data through EventSender.
                    OnCommandSuccess(onSuccess, data);
                },
                (error) =>
                {
                    // The failure path adds no bytes. It only counts the failure and queues
                    // onError.
                    OnCommandFailed(onError, error);
                });

            return transaction;
        }

        /// <summary>
        /// Same as the overload below, using AppURL as the base.
        /// </summary>
        protected IDownloadTransaction Post<TReq, TResp>(string command, TReq parameter, Func<string, IHttpError> onValidate, Action<TResp> onSuccess, Action<IHttpError> onError)
        {
            return Post(AppURL, command, parameter, onValidate, onSuccess, onError);
        }

        /// <summary>
        /// POST mirror of Get: it has the same null-backend handling, pending count and byte
        /// accounting, and sends the parameter as the request body.
        /// </summary>
        protected IDownloadTransaction Post<TReq, TResp>(string url, string command, TReq parameter, Func<string, IHttpError> onValidate, Action<TResp> onSuccess, Action<IHttpError> onError)
        {
            if (CurrentHttpApi == null)
            {
                var errorMessage = string.Format("Client POST request '{0}' failed due to IHttpApi is null", command);

                Debug.LogWarning(errorMessage);

                EventSender.SendEvent(onError, (IHttpError)new HttpError(errorMessage));

                return null;
            }

            EventSender.InitMainThreadEvents();

            pendingRequestCount++;

            IDownloadTransaction transaction = null;

            transaction = CurrentHttpApi.Post<TReq, TResp>(url + "/" + command, parameter, onValidate,
                (data) =>
                {
                    // Update downloaded and uploaded bytes length
                    if (transaction != null)
                    {
                        bytesDownloaded += transaction.BytesDownloaded;
                        bytesUploaded += transaction.BytesUploaded;
                    }

                    OnCommandSuccess(onSuccess, data);
                },
                (error) =>
                {
                    OnCommandFailed(onError, error);
                });

            return transaction;
        }

        /// <summary>
        /// Wraps a synchronous handler into the callback form. The wrapper runs on a thread-pool
        /// thread in the overload below, treats a null handler as true, and sends its result to the
        /// callback through EventSender.SendEvent.
        /// </summary>
        protected IDownloadTransaction DoAsyncPost<TReq, TResp>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<TResp, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            return DoAsyncPost<TReq, TResp>(command, name, data, onValidate, (d, callback) => EventSender.SendEvent(callback, onResponce == null ? true : onResponce(d)), onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        /// <summary>
        /// Posts to AppURL and times three phases: loadDt is measured up to the response,
        /// deserializeDt up to the moment the handler calls back, and the last figure covers the
        /// remaining abort check. startTime is reset between phases, so each figure covers only its
        /// own phase.
        /// </summary>
        protected IDownloadTransaction DoAsyncPost<TReq, TResp>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Action<TResp, Action<bool>> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            DateTime startTime = DateTime.UtcNow;

            // Returns -1 when no group is given. In that case CurrentTransactionNumber also
            // returns -1, so the abort checks below never fire.
            int trNum = UpdateCurrentTransaction(abortableGroup, abortable);

            IDownloadTransaction transaction = null;

            transaction = this.Post<TReq, TResp>(AppURL, command, data, onValidate,
                (d) =>
                {
                    double loadDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    HttpError abortedOrExceptionError = null;

                    // For example, requests A and B in group "list" get numbers 1 and 2. When A's
                    // response arrives, the group's current number is 2, so A is reported as
                    // aborted instead of being handled.
                    if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                    {
                        // An abort error carries status OK, so SendEvent logs it only in debug
                        // mode and does not call OnFail.
                        abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    // A non-aborted response with a handler goes to a thread-pool work item. The
                    // handler must call the given callback exactly once, or neither onSuccess nor
                    // onError ever fires.
                    if ((abortedOrExceptionError == null) && (onResponce != null))
                    {
                        ThreadPool.QueueUserWorkItem(
                            (si) =>
                            {
                                onResponce(d,
                                    (ok) =>
                                    {
                                        double deserializeDt = (DateTime.UtcNow - startTime).TotalSeconds;

                                        startTime = DateTime.UtcNow;

                                        // A second check catches a newer request started while the
                                        // handler was running. The handler's work has already been
                                        // done, but the request is still reported as aborted.
                                        if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                                        {
                                            abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                                        }

                                        // This runs on a thread-pool thread, so the result is
                                        // routed through SendMainThreadEvent.
                                        SendMainThreadEvent(ok && (abortedOrExceptionError == null),
                                            name, d,
                                            onSuccess, onError,
                                            abortedOrExceptionError,
                                            loadDt, deserializeDt, (DateTime.UtcNow - startTime).TotalSeconds, logoutOnFail);
                                    });
                            });
                    }
                    else
                    {
                        // With no handler, or after an abort, the result is reported directly.
                        // Passing -1 for the later phases makes a success log show only the load
                        // time.
                        SendEvent((abortedOrExceptionError == null), name, d, onSuccess, onError, abortedOrExceptionError, loadDt, -1.0, -1.0, logoutOnFail);
                    }
                },
                (error) =>
                {
                    // A transport error is replaced by an abort error when a newer request in the
                    // group has started, so a superseded failure does not trigger OnFail.
                    IHttpError transactionError = error;

                    if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                    {
                        transactionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    // There is no data on failure. The time passed is measured from the request
                    // start.
                    SendEvent(false, name, null, onSuccess, onError, transactionError, (DateTime.UtcNow - startTime).TotalSeconds, -1, -1, logoutOnFail);
                });

            return transaction;
        }

        /// <summary>
        /// Synchronous variant: OnResponce runs inline in the success callback, not on the thread
        /// pool. A null request returns null and no callback ever fires. This method is virtual and
        /// is also the target of HttpPostRequest.Post.
        /// </summary>
        protected virtual IDownloadTransaction DoPost<TReq, TResp>(string url, string command, string name, TReq data, IHttpRequestData<TResp> request)
        {
            if (request == null)
            {
                return null;
            }

            DateTime startTime = DateTime.UtcNow;

            int trNum = UpdateCurrentTransaction(request.AbortableGroup, request.Abortable);

            return this.Post<TReq, TResp>(url, command, data, request.OnValidate,
                (d) =>
                {
                    double loadDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    IHttpError abortedOrExceptionError = null;

                    if (request.Abortable && (trNum != CurrentTransactionNumber(request.AbortableGroup)))
                    {
                        abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(request.AbortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    // An abort skips OnResponce entirely. A null handler counts as success.
                    bool ok = (abortedOrExceptionError == null) && (request.OnResponce == null ? true : request.OnResponce(d));

                    // deserializeDt here covers the inline OnResponce call. The third time passed
                    // to SendEvent is near zero.
                    double deserializeDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    // When OnResponce returns false and there was no abort, the error is null.
                    // SendEvent then builds a "failed to deserialize" message and may call OnFail
                    // with a null error.
                    SendEvent(ok,
                              name, d,
                              request.OnSuccess, request.OnError,
                              abortedOrExceptionError,
                              loadDt, deserializeDt, (DateTime.UtcNow - startTime).TotalSeconds, request.LogoutOnFail);
                },
                (error) =>
                {
                    // Same abort substitution as on the success path, so superseded requests fail
                    // quietly.
                    IHttpError transactionError = error;

                    if (request.Abortable && (trNum != CurrentTransactionNumber(request.AbortableGroup)))
                    {
                        transactionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(request.AbortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    SendEvent(false, name, null, request.OnSuccess, request.OnError, transactionError, (DateTime.UtcNow - startTime).TotalSeconds, -1, -1, request.LogoutOnFail);
                });
        }

        /// <summary>
        /// GET counterpart of the DoAsyncPost adapter. The handler runs on a thread-pool thread,
        /// and a null handler counts as true.
        /// </summary>
        protected IDownloadTransaction DoAsyncGet<T>(string url, string command, string name, Func<string, IHttpError> onValidate, Func<T, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
            where T : class
        {
            return DoAsyncGet<T>(url, command, name, onValidate, (d, callback) => EventSender.SendEvent(callback, onResponce == null ? true : onResponce(d)), onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        /// <summary>
        /// Same pipeline as DoAsyncPost, but it takes an explicit base URL and sends a GET.
        /// </summary>
        protected IDownloadTransaction DoAsyncGet<T>(string url, string command, string name, Func<string, IHttpError> onValidate, Action<T, Action<bool>> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
            where T : class
        {
            DateTime startTime = DateTime.UtcNow;

            int trNum = UpdateCurrentTransaction(abortableGroup, abortable);

            return this.Get<T>(url, command, onValidate,
                (d) =>
                {
                    double loadDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    HttpError abortedOrExceptionError = null;

                    if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                    {
                        abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    if ((abortedOrExceptionError == null) && (onResponce != null))
                    {
                        ThreadPool.QueueUserWorkItem(
                            (si) =>
                            {
                                onResponce(d,
                                    (ok) =>
                                    {
                                        double deserializeDt = (DateTime.UtcNow - startTime).TotalSeconds;

                                        startTime = DateTime.UtcNow;

                                        if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                                        {
                                            abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                                        }

                                        SendMainThreadEvent(ok && (abortedOrExceptionError == null),
                                            name, d,
                                            onSuccess, onError,
                                            abortedOrExceptionError,
                                            loadDt, deserializeDt, (DateTime.UtcNow - startTime).TotalSeconds, logoutOnFail);
                                    });
                            });
                    }
                    else
                    {
                        SendEvent((abortedOrExceptionError == null), name, d, onSuccess, onError, abortedOrExceptionError, loadDt, -1.0, -1.0, logoutOnFail);
                    }
                },
                (error) =>
                {
                    IHttpError transactionError = error;

                    if (abortable && (trNum != CurrentTransactionNumber(abortableGroup)))
                    {
                        transactionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(abortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    SendEvent(false, name, null, onSuccess, onError, transactionError, (DateTime.UtcNow - startTime).TotalSeconds, -1, -1, logoutOnFail);
                });
        }

        /// <summary>
        /// GET counterpart of the request-based DoPost, with the response handler run inline. A
        /// null request returns null and no callback fires.
        /// </summary>
        protected IDownloadTransaction DoGet<T>(string url, string command, string name, IHttpRequestData<T> request)
            where T : class
        {
            if (request == null)
            {
                return null;
            }

            DateTime startTime = DateTime.UtcNow;

            int trNum = UpdateCurrentTransaction(request.AbortableGroup, request.Abortable);

            return this.Get<T>(url, command, request.OnValidate,
                (d) =>
                {
                    double loadDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    IHttpError abortedOrExceptionError = null;

                    if (request.Abortable && (trNum != CurrentTransactionNumber(request.AbortableGroup)))
                    {
                        abortedOrExceptionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(request.AbortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    // An abort skips OnResponce. A false result without an abort leads to the
                    // generated "failed to deserialize" error.
                    bool ok = (abortedOrExceptionError == null) && (request.OnResponce == null ? true : request.OnResponce(d));

                    double deserializeDt = (DateTime.UtcNow - startTime).TotalSeconds;

                    startTime = DateTime.UtcNow;

                    SendEvent(ok,
                        name, d,
                        request.OnSuccess, request.OnError,
                        abortedOrExceptionError,
                        loadDt, deserializeDt, (DateTime.UtcNow - startTime).TotalSeconds, request.LogoutOnFail);
                },
                (error) =>
                {
                    IHttpError transactionError = error;

                    if (request.Abortable && (trNum != CurrentTransactionNumber(request.AbortableGroup)))
                    {
                        transactionError = new HttpError(HttpStatusCode.OK, string.Format("Client '{0}' transaction #{1} aborted by tranaction #{2} ({3:0.000} secs)", command, trNum, CurrentTransactionNumber(request.AbortableGroup), (DateTime.UtcNow - startTime).TotalSeconds));
                    }

                    SendEvent(false, name, null, request.OnSuccess, request.OnError, transactionError, (DateTime.UtcNow - startTime).TotalSeconds, -1, -1, request.LogoutOnFail);
                });
        }

        /// <summary>
        /// Uses AppURL and defaults logoutOnFail to true. The overload below that takes an explicit
        /// URL defaults it to false.
        /// </summary>
        protected IDownloadTransaction DoPost<TReq, TResp>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<TResp, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            return DoPost<TReq, TResp>(AppURL, command, name, data, onValidate, onResponce, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        /// <summary>
        /// Returns a new, empty property bag on each call.
        /// </summary>
        protected static IHttpRequestData<TResp> CreateRequestData<TResp>()
        {
            return new HttpRequestData<TResp>();
        }

        /// <summary>
        /// Virtual, so a subclass can return its own request type. The GET factory below is public,
        /// but this one is protected.
        /// </summary>
        protected virtual IHttpPostRequest<TReq, TResp> CreatePostRequest<TReq, TResp>()
        {
            return new HttpPostRequest<TReq, TResp>(this);
        }

        public virtual IHttpGetRequest<TResp> CreateGetRequest<TResp>()
            where TResp : class // T can only be a reference type.
        {
            return new HttpGetRequest<TResp>(this);
        }

        /// <summary>
        /// Copies every argument, including the abort settings, into a new request-data object and
        /// forwards to the virtual DoPost.
        /// </summary>
        protected IDownloadTransaction DoPost<TReq, TResp>(string url, string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<TResp, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = false, string abortableGroup = null, bool abortable = false)
        {
            IHttpRequestData<TResp> rd = CreateRequestData<TResp>();

            rd.OnValidate = onValidate;
            rd.OnResponce = onResponce;
            rd.OnSuccess = onSuccess;
            rd.OnError = onError;
            rd.LogoutOnFail = logoutOnFail;

            rd.AbortableGroup = abortableGroup;
            rd.Abortable = abortable;

            return DoPost<TReq, TResp>(url, command, name, data, rd);
        }

        /// <summary>
        /// Same as the overload below, using AppURL as the base.
        /// </summary>
        protected IDownloadTransaction DoGet<T>(string command, string name, Func<string, IHttpError> onValidate, Func<T, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true)
            where T : class
        {
            return DoGet<T>(AppURL, command, name, onValidate, onResponce, onSuccess, onError, logoutOnFail);
        }

        /// <summary>
        /// These overloads set no abortable group, so trNum is -1 and requests made through them
        /// are never reported as aborted.
        /// </summary>
        protected IDownloadTransaction DoGet<T>(string url, string command, string name, Func<string, IHttpError> onValidate, Func<T, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true)
            where T : class
        {
            IHttpRequestData<T> rd = CreateRequestData<T>();

            rd.OnValidate = onValidate;
            rd.OnResponce = onResponce;
            rd.OnSuccess = onSuccess;
            rd.OnError = onError;
            rd.LogoutOnFail = logoutOnFail;

            return DoGet<T>(url, command, name, rd);
        }

        /// <summary>
        /// Defers SendEvent through EventSender's main-thread queue. Used when the result is
        /// produced on a thread-pool thread.
        /// </summary>
        private void SendMainThreadEvent(bool ok, string command, object data, Action onSuccess, Action<IHttpError> onError, HttpError error, double loadTime = -1, double deserializeTime = -1, double updateTime = -1, bool logoutOnFail = true)
        {
            EventSender.SendMainThreadEvent(() => SendEvent(ok, command, data, onSuccess, onError, error, loadTime, deserializeTime, updateTime, logoutOnFail));
        }

        /// <summary>
        /// On success, picks a log format from the positive timings; for example, a load of 0.25
        /// with -1 for the other two logs "(0.250 secs)". On failure, OK-status errors are logged
        /// only in debug mode, while other errors log a warning and call OnFail if logoutOnFail is
        /// true. onError is always invoked on failure, with a generated HttpError when none was
        /// given.
        /// </summary>
        protected void SendEvent(bool ok, string command, object data, Action onSuccess, Action<IHttpError> onError, IHttpError error, double loadTime = -1, double deserializeTime = -1, double updateTime = -1, bool logoutOnFail = true)
        {
            if (ok)
            {
                if (DebugManager.IsDebugMode)
                {
                    if ((loadTime > 0) && (deserializeTime > 0) && (updateTime > 0))
                    {
                        Debug.Log(string.Format("Client '{0}' success ({1:0.000}+{2:0.000}+{3:0.000} secs)", command, loadTime, deserializeTime, updateTime));
                    }
                    else
                        if ((loadTime > 0) && (deserializeTime >= 0))
                    {
                        Debug.Log(string.Format("Client '{0}' success ({1:0.000}+{2:0.000} secs)", command, loadTime, deserializeTime));
                    }
                    else
                        if (loadTime > 0)
                    {
                        Debug.Log(string.Format("Client '{0}' success ({1:0.000} secs)", command, loadTime));
                    }
                    else
                    {
                        Debug.Log(string.Format("Client '{0}' success", command));
                    }
                }

                EventSender.SendEvent(onSuccess);
            }
            else
            {
                string errorMessage;

                if (error != null)
                {
                    errorMessage = string.Format("Client '{0}' failed due to error: '{1}'", command, error.Error);
                }
                else
                {
                    // A null error here means the response handler reported false without any
                    // other error.
                    errorMessage = string.Format("Client '{0}' failed due to failed to deserialize response data", command);
                }

                // The abort errors built in this class carry status OK. Treating OK as quiet keeps
                // superseded requests from failing the client.
                if ((error != null) && (error.Status == HttpStatusCode.OK))
                {
                    if (DebugManager.IsDebugMode)
                    {
                        Debug.Log(errorMessage);
                    }
                }
                else
                {
                    Debug.LogWarning(errorMessage);

                    if (logoutOnFail)
                    {
                        this.OnFail(error);
                    }
                }

                // Callers always receive a non-null error, even when the failure came only from a
                // false handler result.
                EventSender.SendEvent(onError, error == null ? new HttpError(errorMessage) : error);
            }
        }

        /// <summary>
        /// Counts the failure, removes it from the pending count, and queues onError through
        /// EventSender.
        /// </summary>
        private void OnCommandFailed(Action<IHttpError> onError, IHttpError error)
        {
            failedRequestCount++;

            pendingRequestCount--;

            EventSender.SendMainThreadEvent(onError, error);
        }

        /// <summary>
        /// Counts the success, removes it from the pending count, and queues onSuccess with the
        /// data through EventSender.
        /// </summary>
        private void OnCommandSuccess<T>(Action<T> onSuccess, T data)
        {
            successfulRequestCount++;

            pendingRequestCount--;

            EventSender.SendMainThreadEvent(onSuccess, data);
        }

        /// <summary>
        /// Returns -1 for an empty group. Otherwise it creates the group entry on first use and
        /// pre-increments its number, so successive calls return 1, 2, 3 and so on. It takes out
        /// the stored transaction, nulls the slot, and calls Clear on it. The abortable argument is
        /// not consulted.
        /// </summary>
        private int UpdateCurrentTransaction(string abortableGroup, bool abortable)
        {
            if (string.IsNullOrEmpty(abortableGroup))
            {
                return -1;
            }

            AbortableTransactionsData data;

            if (!abortableTransactionsDataList.TryGetValue(abortableGroup, out data))
            {
                data = new AbortableTransactionsData();
                abortableTransactionsDataList.Add(abortableGroup, data);
            }

            int trNum = ++data.TransactionNumber;

            var transaction = data.Transaction;

            data.Transaction = null;

            if (transaction != null)
            {
                transaction.Clear();
            }

            return trNum;
        }

        /// <summary>
        /// Returns -1 for an empty or unknown group. Otherwise it returns the number of the most
        /// recently started request in that group.
        /// </summary>
        private int CurrentTransactionNumber(string abortableGroup)
        {
            if (string.IsNullOrEmpty(abortableGroup))
            {
                return -1;
            }

            AbortableTransactionsData trData;

            if (!abortableTransactionsDataList.TryGetValue(abortableGroup, out trData))
            {
                return -1;
            }

            return trData.TransactionNumber;
        }

        /// <summary>
        /// Makes the first registered backend assignable to T current and returns true, or logs and
        /// returns false when none matches. It returns true at once when the current backend has
        /// exactly type T. Before switching, the header handler is detached from the old backend,
        /// and it is attached to the new one afterwards.
        /// </summary>
        public bool SetHttpApi<T>() where T : IHttpApi
        {
            if ((CurrentHttpApi != null) && (typeof(T) == CurrentHttpApi.GetType()))
            {
                return true;
            }

            // For WWWApi, InitHttpApi runs before the switch, so it acts on the backend that is
            // current at that moment.
            if (typeof(T) == typeof(WWWApi))
            {
                InitHttpApi();
            }

            IEnumerable<T> httpApiWebGL = httpApiList.OfType<T>();

            if (httpApiWebGL != null)
            {
                // An empty match means no registered backend is of type T, which leads to the
                // failure log below.
                if (httpApiWebGL.FirstOrDefault() != null)
                {
                    var previousHttpApi = CurrentHttpApi;

                    if (CurrentHttpApi != null)
                    {
                        CurrentHttpApi.SetGetHeadersHandler(null);
                    }

                    // Switches by index of that matched instance, so later CurrentHttpApi reads
                    // return it.
                    currentHttpApiIndex = httpApiList.IndexOf(httpApiWebGL.FirstOrDefault());

                    if (CurrentHttpApi != null)
                    {
                        CurrentHttpApi.SetGetHeadersHandler(SetHeaders);
                    }

                    // No switch is logged at construction, when there was no previous backend.
                    if (previousHttpApi != null)
                    {
                        Debug.Log(string.Format("Client switched to '{0}' from '{1}' http API", CurrentHttpApi.GetType().Name, previousHttpApi.GetType().Name));
                    }

                    return true;
                }
            }

            Debug.Log(string.Format("Client switching to '{0}' from '{1}' http API failed due to unknown API requsted", typeof(T).Name, (CurrentHttpApi != null) ? CurrentHttpApi.GetType().Name : "---"));

            return false;
        }
    }
}
