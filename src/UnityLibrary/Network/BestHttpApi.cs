/*
 * Sends HTTP GET and POST requests through the BestHTTP library and hands the results to caller
 * callbacks. Each call returns a transaction that tracks status, progress and byte counts. The
 * call builds an HTTPRequest with the instance timeouts, lets an optional handler add headers,
 * attaches a completion callback and sends the request. The returned Transaction holds the
 * request, so the caller can clear or abort it. When the callback fires, Check sorts the request's
 * end state and either reports an error or lets the body be validated and converted to the
 * requested type. Success marks the transaction OK before onSuccess runs, and errors set a status
 * and message on it, which disposes the request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using BestHTTP;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;
using UnityEngine;

namespace UnityLibrary.Network
{
    public class BestHttpApi : IHttpApi
    {
        public BestHttpApi()
        {
            // These three values are in milliseconds: 6000 for the request, 5000 for the connect.
            // MaxLoginTimeOut is not read anywhere in this class.
            MaxRequestTimeOut = 6000;
            MaxConnectTimeOut = 5000;
            MaxLoginTimeOut = 5000;
            // HTTPManager settings are static, so they apply to every request the library sends in
            // the process, not only to this instance's requests; each new instance sets them again
            // and adds one more callback to ServicePointManager.
            HTTPManager.MaxConnectionPerServer = 20;
            HTTPManager.KeepAliveDefaultValue = true;
            HTTPManager.IsCookiesEnabled = false;
            HTTPManager.IsCachingDisabled = true;
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Read each time Get or Post builds a request, so a change affects only requests started
        /// after it.
        /// </summary>
        public int MaxRequestTimeOut { get; set; }
        public int MaxConnectTimeOut { get; set; }
        public int MaxLoginTimeOut { get; set; }

        /// <summary>
        /// T chooses how the body becomes a result: a string is passed through as text, byte[] as
        /// the raw bytes, and Texture2D is decoded as an image, while any other type is read as
        /// JSON. The transaction is returned at once; onSuccess or onError runs later from the
        /// request callback, or before return if building or sending throws.
        /// </summary>
        public IDownloadTransaction Get<T>(string url,
            Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError)
            where T : class
        {
            var transaction = new Transaction();
            try
            {
                // Start time for every log line below, which reports elapsed seconds such as
                // '(0.250 secs)'.
                var time = DateTime.UtcNow;
                var request = new HTTPRequest(new Uri(url))
                {
                    IsKeepAlive = true,
                    Timeout = TimeSpan.FromMilliseconds(MaxRequestTimeOut),
                    ConnectTimeout = TimeSpan.FromMilliseconds(MaxConnectTimeOut),
                    DisableCache = true,
                };

                // Headers have to be on the request before Send, so the handler given to
                // SetGetHeadersHandler is asked here with the GET type.
                ConfigureRequest(request, HttpMethodType.Get);
                // Linking the request to the transaction lets a later SetError or Clear abort and
                // dispose it.
                transaction.SetRequest(request);
                request.Callback = (req, response) =>
                {
                    // Whenever Check returns false it has already set the transaction error and
                    // raised onError, or resent the request, so nothing more happens here.
                    if (Check(url, "BestHttpApi GET", time, req, response, onError, transaction))
                    {
                        try
                        {
                            string rs = null;
                            var ret = default(T);
                            if (typeof(T) == typeof(string))
                            {
                                rs = response.DataAsText;
                                // onValidate sees the raw text before any conversion; a non-null
                                // result stops the flow and is reported with the status that
                                // result carries.
                                if (onValidate != null)
                                {
                                    var error = onValidate(rs);
                                    if (error != null)
                                    {
                                        var errorMsg =
                                            string.Format("BestHttpApi GET request '{0}' failed ({1:0.000} secs) due to error: '{2}'",
                                                url, (DateTime.UtcNow - time).TotalSeconds, error.Error);
                                        Debug.LogWarning(errorMsg);
                                        EventSender.SendEvent<IHttpError>(onError, new HttpError(error.Status, errorMsg));
                                        return;
                                    }
                                }
                                ret = rs as T;
                            }
                            else if (typeof(T) == typeof(byte[]))
                            {
                                // Only the string and JSON branches call onValidate; byte[] and
                                // Texture2D skip it, and rs stays null, so the end log shows no
                                // body text.
                                ret = response.Data as T;
                            }
                            else if (typeof(T) == typeof(Texture2D))
                            {
                                // LoadImage replaces the 0 by 0 size with the size of the decoded
                                // image; if LoadImage returns false, ret stays null and onSuccess
                                // still receives null.
                                var tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                                if (tex.LoadImage(response.Data))
                                {
                                    ret = tex as T;
                                }
                            }
                            else
                            {
                                rs = response.DataAsText;
                                if (onValidate != null)
                                {
                                    var error = onValidate(rs);
                                    if (error != null)
                                    {
                                        var errorMsg =
                                            string.Format("BestHttpApi GET request '{0}' failed ({1:0.000} secs) due to error: '{2}'",
                                                url, (DateTime.UtcNow - time).TotalSeconds, error.Error);
                                        Debug.LogWarning(errorMsg);
                                        EventSender.SendEvent<IHttpError>(onError, new HttpError(error.Status, errorMsg));
                                        return;
                                    }
                                }
                                // If the body is empty, onError is raised and the transaction is
                                // given an error status, so onSuccess is not called.
                                if (!String.IsNullOrEmpty(rs))
                                {
                                    // An exception thrown by Deserialize is caught by the catch
                                    // below, which reports NotModified with the exception text.
                                    ret = JsonSerializer.Deserialize<T>(rs);
                                }
                                else
                                {
                                    var errorMsg = string.Format("BestHttpApi GET request '{0}' failed to deserialize data to {1} type ({2:0.000} secs) due to error: '{3}'",
                                        url, typeof(T).Name, (DateTime.UtcNow - time).TotalSeconds, "Null response");
                                    Debug.LogWarning(errorMsg);
                                    // An empty body for a JSON type is reported as NotModified
                                    // (304), with 'Null response' in the message.
                                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.NotModified, errorMsg));
                                    transaction.SetError(HttpStatusCode.NotModified, errorMsg);
                                    return;
                                }
                            }
                            // req.Downloaded is counted only when the response carried data. From
                            // 1024 bytes up the size is shown in KB with one decimal: 1536 bytes
                            // gives 1536/102.4 = 15, rounded to 15, then divided by 10 gives 1.5
                            // KB, while 800 bytes shows as '800 B'.
                            var dataLength = response.Data != null ? req.Downloaded : 0;
                            Log(
                                string.Format("BestHttpApi GET end response '{0}' ({1:0.000} secs, {2}): '{3}'",
                                    url, (DateTime.UtcNow - time).TotalSeconds,
                                    dataLength >= 1024 ? string.Format("{0} KB", Mathf.RoundToInt(dataLength / 102.4f) / 10f) : string.Format("{0} B", dataLength),
                                    EventSender.NormalizeMessage(rs)));
                            // The transaction is marked OK before onSuccess runs, so a handler
                            // reading IsDone or Progress sees true and 1.
                            transaction.SetAsDone();
                            EventSender.SendEvent<T>(onSuccess, ret);
                        }
                        catch (Exception ex)
                        {
                            var errorMsg =
                                string.Format("BestHttpApi GET request '{0}' failed due to error: {1}",
                                    url, EventSender.NormalizeMessage(ex.ToString()));
                            Debug.LogWarning(errorMsg);
                            // Exceptions thrown while building the result, for example from
                            // Deserialize, end here with NotModified as the status.
                            transaction.SetError(HttpStatusCode.NotModified, ex);
                            EventSender.SendEvent<IHttpError>(onError, new HttpError(ex));
                        }
                    }
                };
                Log(string.Format("BestHttpApi GET begin request '{0}'", url));
                // Send queues the request; the callback above runs when the request ends.
                request.Send();
            }
            catch (WebException ex)
            {
                // A WebException keeps its own status, and the log line names the response URI in
                // place of url.
                var errorMsg = string.Format("BestHttpApi GET request '{0}' failed due to error [{1}]: {2}",
                    ex.Response.ResponseUri, ex.Status, ex.Message);
                Debug.LogWarning(errorMsg);
                transaction.SetError(ex);
                EventSender.SendEvent<IHttpError>(onError, new HttpError(ex));
            }
            catch (Exception ex)
            {
                // Any other exception before or during Send, such as a malformed url rejected by
                // new Uri, lands here, and the transaction gets SeeOther with the exception text.
                var errorMsg = string.Format("BestHttpApi GET request '{0}' failed due to error: {1}",
                    url, ex);
                Debug.LogError(errorMsg);
                transaction.SetError(HttpStatusCode.SeeOther, ex);
                EventSender.SendEvent<IHttpError>(onError, new HttpError(ex));
            }
            // The same transaction is returned whether the request was sent or failed early; in
            // the failed case its StatusCode already holds the error.
            return transaction;
        }

        /// <summary>
        /// parameter is serialized to JSON and sent as the UTF-8 body. A TResp of long or string is
        /// converted directly from the response text, and any other type is deserialized from JSON.
        /// Get has a class constraint that this method lacks, which is what lets TResp be long.
        /// </summary>
        public IDownloadTransaction Post<TReq, TResp>(string url, TReq parameter,
            Func<string, IHttpError> onValidate, Action<TResp> onSuccess, Action<IHttpError> onError)
        {
            var transaction = new Transaction();
            try
            {
                var time = DateTime.UtcNow;
                var request = new HTTPRequest(new Uri(url), HTTPMethods.Post)
                {
                    IsKeepAlive = true,
                    Timeout = TimeSpan.FromMilliseconds(MaxRequestTimeOut),
                    ConnectTimeout = TimeSpan.FromMilliseconds(MaxConnectTimeOut),
                    DisableCache = true,
                };

                ConfigureRequest(request, HttpMethodType.Post);

                string postData;
                // Serialization runs before Send, so if it throws, the generic catch reports the
                // error and nothing is sent.
                JsonSerializer.Serialize(parameter, out postData);
                request.RawData = System.Text.Encoding.UTF8.GetBytes(postData);
                transaction.SetRequest(request);
                request.Callback = (req, response) =>
                {
                    if (Check(url, "BestHttpApi POST", time, req, response, onError, transaction))
                    {
                        // A long or string response is converted from the raw text. Text that
                        // cannot be converted is reported through onError and the transaction
                        // is given an error status.
                        if (typeof(TResp) == typeof(long) || typeof(TResp) == typeof(string))
                        {
                            var rs = response.DataAsText;
                            if (onValidate != null)
                            {
                                var error = onValidate(rs);
                                if (error != null)
                                {
                                    var errorMsg =
                                        string.Format("BestHttpApi POST response '{0}' failed ({1:0.000} secs) due to error: '{2}'",
                                            url, (DateTime.UtcNow - time).TotalSeconds, error.Error);
                                    Debug.LogWarning(errorMsg);
                                    EventSender.SendEvent<IHttpError>(onError, new HttpError(error.Status, errorMsg));
                                    return;
                                }
                            }

                            TResp value;
                            try
                            {
                                // Convert.ChangeType parses the text, so '42' becomes 42L for
                                // long, while an empty body or 'abc' throws and is handled just
                                // below.
                                value = (TResp)Convert.ChangeType(rs, typeof(TResp));
                            }
                            catch (Exception ex)
                            {
                                var errorMsg =
                                    string.Format("BestHttpApi POST '{0}' failed to convert response data to '{1}' type: '{2}'",
                                        url, typeof(TResp), EventSender.NormalizeMessage(ex.ToString()));
                                Debug.LogWarning(errorMsg);
                                transaction.SetError(HttpStatusCode.SeeOther, errorMsg);
                                EventSender.SendEvent<IHttpError>(onError, new HttpError(errorMsg));
                                return;
                            }
                            // Uploaded is counted when a body string exists; both sizes go through
                            // DataLengthToString and are logged together as, for example,
                            // '512B+1.5KB'.
                            var uploaded = postData != null ? req.Uploaded : 0;
                            var downloaded = response.Data != null ? req.Downloaded : 0;
                            Log(string.Format("BestHttpApi POST end response '{0}' ({1:0.000} secs, {2}+{3}): '{4}'",
                                url, (DateTime.UtcNow - time).TotalSeconds, 
                                DataLengthToString(uploaded),
                                DataLengthToString(downloaded),
                                EventSender.NormalizeMessage(rs)));
                            transaction.SetAsDone();
                            EventSender.SendEvent<TResp>(onSuccess, value);
                        }
                        else
                        {
                            try
                            {
                                var rs = response.DataAsText;
                                if (onValidate != null)
                                {
                                    var error = onValidate(rs);
                                    if (error != null)
                                    {
                                        var errorMsg =
                                            string.Format("BestHttpApi POST response '{0}' failed ({1:0.000} secs) due to error: '{2}'",
                                                url, (DateTime.UtcNow - time).TotalSeconds, error.Error);
                                        Debug.LogWarning(errorMsg);
                                        EventSender.SendEvent<IHttpError>(onError, new HttpError(error.Status, errorMsg));
                                        return;
                                    }
                                }

                                // Exceptions from deserialization, and from the logging and
                                // completion steps after it, are caught below and turned into a
                                // SeeOther error carrying the exception text.
                                TResp ret = JsonSerializer.Deserialize<TResp>(rs);
                                var uploaded = postData != null ? req.Uploaded : 0;
                                var downloaded = response.Data != null ? req.Downloaded : 0;
                                Log(string.Format("BestHttpApi POST end response '{0}' ({1:0.000} secs, {2}+{3}): '{4}'",
                                    url, (DateTime.UtcNow - time).TotalSeconds,
                                    DataLengthToString(uploaded),
                                    DataLengthToString(downloaded),
                                    EventSender.NormalizeMessage(rs)));
                                transaction.SetAsDone();
                                EventSender.SendEvent<TResp>(onSuccess, ret);
                            }
                            catch(Exception ex)
                            {
                                var errorMsg =
                                    string.Format("BestHttpApi POST '{0}' failed to deserialize response data to '{1}' type: '{2}'",
                                        url, typeof(TResp), EventSender.NormalizeMessage(ex.ToString()));
                                Debug.LogWarning(errorMsg);
                                transaction.SetError(HttpStatusCode.SeeOther, errorMsg);
                                EventSender.SendEvent<IHttpError>(onError, new HttpError(errorMsg));
                            }
                        }
                    }
                };
                Log(string.Format("BestHttpApi POST begin request '{0}': '{1}'", url, EventSender.NormalizeMessage(postData)));
                request.Send();
            }
            catch (WebException ex)
            {
                Debug.LogWarning(string.Format("BestHttpApi POST request '{0}' failed due to error [{1}]: {2}",
                    ex.Response, ex.Status, ex.Message));
                transaction.SetError(ex);
                EventSender.SendEvent<IHttpError>(onError, new HttpError(ex));
            }
            catch (Exception ex)
            {
                Debug.LogError(string.Format("BestHttpApi POST request '{0}' failed due to error: {1}", url, ex));
                transaction.SetError(HttpStatusCode.SeeOther, ex);
                EventSender.SendEvent<IHttpError>(onError, new HttpError(ex));
            }
            return transaction;
        }

        /// <summary>
        /// Tracks one request for the caller. statusCode starts at 0 (UnknownCode), becomes OK
        /// through SetAsDone, or takes an error code through SetError. Every SetError and Clear
        /// goes through Abort, which stops a request that is still running, disposes it and drops
        /// the reference, so byte counts read 0 afterwards.
        /// </summary>
        private class Transaction : IDownloadTransaction
        {
            public const HttpStatusCode UnknownCode = (HttpStatusCode)0;

            private HTTPRequest request;
            private string error;
            private HttpStatusCode statusCode;

            /// <summary>
            /// Raised from Abort only while a request is still held; a second SetError or Clear
            /// finds request null and raises nothing.
            /// </summary>
            public event Action<IDownloadTransaction> Cleared;

            public void SetAsDone()
            {
                statusCode = HttpStatusCode.OK;
            }

            public void SetError(WebException ex)
            {
                // The WebException status number is cast as it is into HttpStatusCode.
                SetError((HttpStatusCode)ex.Status, ex.ToString());
            }

            public void SetError(HttpStatusCode statusCode, Exception ex)
            {
                SetError(statusCode, ex.ToString());
            }

            public void SetError(HttpStatusCode statusCode, string error)
            {
                this.statusCode = statusCode;
                this.error = error;
                // Abort runs after both fields are set, so Cleared handlers already see the error
                // status and message.
                Abort();
            }

            public void SetRequest(HTTPRequest request)
            {
                this.request = request;
            }

            private void Abort()
            {
                if (request == null)
                {
                    return;
                }
                // Only requests that have not finished are aborted; finished ones, including one
                // whose callback is running now, are just disposed.
                if (request.State == HTTPRequestStates.Queued ||
                    request.State == HTTPRequestStates.Initial ||
                    request.State == HTTPRequestStates.Processing)
                {
                    request.Abort();
                }
                request.Dispose();
                request = null;
                EventSender.SendEvent<IDownloadTransaction>(Cleared, this);
            }

            public void Clear()
            {
                // Resetting to 0 makes IsDone false and Progress 0 once the request is dropped;
                // the last error text is kept.
                statusCode = UnknownCode;
                Abort();
            }

            public HttpStatusCode StatusCode
            {
                get { return statusCode; }
            }

            float IDownloadTransaction.Progress
            {
                get
                {
                    // For example, 512 of 2048 bytes downloaded gives 0.25; a DownloadLength of 0
                    // or less returns 0, which avoids dividing by zero.
                    if (statusCode == HttpStatusCode.OK)
                    {
                        return 1;
                    }
                    if (request == null || request.DownloadLength <= 0)
                    {
                        return 0;
                    }
                    return (float)request.Downloaded/(float)request.DownloadLength;
                }
            }

            bool IDownloadTransaction.IsDone
            {
                get { return statusCode == HttpStatusCode.OK; }
            }

            string IDownloadTransaction.Error
            {
                get { return error; }
            }

            /// <summary>
            /// Both byte counts come from the live request and read 0 once Abort has dropped it.
            /// </summary>
            ulong IDownloadTransaction.BytesDownloaded
            {
                get { return (ulong)(request != null ? request.Downloaded : 0); }
            }

            ulong IDownloadTransaction.BytesUploaded
            {
                get { return (ulong)(request != null ? request.Uploaded : 0); }
            }
        }

        /// <summary>
        /// Set through SetGetHeadersHandler; while it is null, requests go out without extra
        /// headers.
        /// </summary>
        private Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler;

        /// <summary>
        /// The handler is asked once per request with the method type, so it can return different
        /// headers for GET and POST. Entries with a null or empty key are skipped. A name not yet
        /// on the request is set, and a name the request already has gets the new value added as a
        /// further header instead of replacing it.
        /// </summary>
        private void ConfigureRequest(HTTPRequest request, HttpMethodType requestType)
        {
            if (request == null || getHeadersHandler == null)
            {
                return;
            }

            var headers = getHeadersHandler(requestType);
            if (headers == null)
            {
                return;
            }

            foreach (var header in headers)
            {
                if (!String.IsNullOrEmpty(header.Key))
                {
                    if (!request.HasHeader(header.Key))
                    {
                        request.SetHeader(header.Key, header.Value);
                    }
                    else
                    {
                        request.AddHeader(header.Key, header.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the request for errors
        /// </summary>
        /// <param name="url"> Url, sended by the request</param>
        /// <param name="caption"> Prefix for caption in error message</param>
        /// <param name="time">Timepoint request</param>
        /// <param name="request">Request to http server</param>
        /// <param name="response">Response from Http server</param>
        /// <param name="onError">Callback about error</param>
        /// <returns> Returns true, if there is no error. Returns false in opposite case.</returns>
        private bool Check(string url,string caption, DateTime time, HTTPRequest request, HTTPResponse response, 
            Action<IHttpError> onError,Transaction transaction)
        {
            string errorMsg;
            // With no request there is no state to read, so this case is reported as SeeOther.
            if(request==null)
            {
                errorMsg = "Request is null";
                Debug.LogWarning(string.Format("{0} failed request '{1}' ({2:0.000} secs) due to error [{3}]: '{4}'",
                                caption,url, (DateTime.UtcNow - time).TotalSeconds, HttpStatusCode.SeeOther, errorMsg));
                transaction.SetError(HttpStatusCode.SeeOther, errorMsg);
                EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.SeeOther, errorMsg));
                return false;
            }
            switch (request.State)
            {
                case HTTPRequestStates.Finished:
                    // Finished means only that the exchange completed; a non-success status such
                    // as 404 is still reported below, with the server's status code.
                    if (response != null && response.IsSuccess)
                    {
                        return true;
                    }
                    else if (response != null)
                    {                        
                        errorMsg = response.DataAsText;                        
                        // The body, when there is one, is joined to the status message as "Message
                        // // 'body'".
                        errorMsg = !String.IsNullOrEmpty(errorMsg) ? 
                                   string.Format("{0} // '{1}'", response.Message, EventSender.NormalizeMessage(errorMsg)) : response.Message;
                        Debug.LogWarning(string.Format("{0} failed request '{1}' ({2:0.000} secs) due to error [{3}]: '{4}'",
                                caption, url, (DateTime.UtcNow - time).TotalSeconds, response.StatusCode, errorMsg));
                        transaction.SetError((HttpStatusCode)response.StatusCode, errorMsg);
                        EventSender.SendEvent<IHttpError>(onError, new HttpError((HttpStatusCode)response.StatusCode, errorMsg));
                        return false;
                    }
                    errorMsg = "Response is null";
                    Debug.LogWarning(string
                            .Format("{0} failed request '{1}' ({2:0.000} secs) due to error [{3}]: '{4}'",
                            caption, url, (DateTime.UtcNow - time).TotalSeconds, HttpStatusCode.SeeOther, errorMsg));
                    transaction.SetError(HttpStatusCode.SeeOther, errorMsg);
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.SeeOther, errorMsg));
                    return false;
                case HTTPRequestStates.Error:
                    if(request.Exception != null && !String.IsNullOrEmpty(request.Exception.Message))
                    {
                        // These two exception messages make Check resend the same request object,
                        // which keeps its Callback, so Check runs again when the new attempt ends.
                        // Tag counts the resends: 0 becomes 1, then 2, and at 2 the test fails, so
                        // a third such error is reported below. While resending, false is returned
                        // without touching the transaction or onError.
                        if (request.Exception.Message.Contains("Array index is out of range") ||
                            request.Exception.Message.Contains("EndWrite failure"))
                        {
                            var aborts = request.Tag != null ? (int)request.Tag : 0;
                            if (aborts < 2)
                            {
                                ++aborts;
                                request.Tag = aborts;
                                Debug.LogWarning(string.Format("{0} failed request '{1}' ({2:0.000} secs) and repited again {3} times",
                                    caption, url, (DateTime.UtcNow - time).TotalSeconds,aborts));
                                request.Send();
                                return false;
                            }
                        }
                    }
                    // With no exception, the message falls back to 'Unknown error'.
                    errorMsg = request.Exception != null ?
                        EventSender.NormalizeMessage(string.Format("'{0}' // '{1}'", request.Exception.Message, request.Exception.StackTrace))
                        : "Unknown error";
                    Debug.LogWarning(
                            string.Format("{0} failed request '{1}' ({2:0.000} secs) due to error: '{3}'",
                            caption,url, (DateTime.UtcNow - time).TotalSeconds, errorMsg));                    
                    transaction.SetError(HttpStatusCode.SeeOther, errorMsg);
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.SeeOther, errorMsg));
                    return false;
                case HTTPRequestStates.Aborted:
                    errorMsg = string.Format("{0} aborted request '{1}' ({2:0.000} secs)",
                        caption, url, (DateTime.UtcNow - time).TotalSeconds);
                    if (DebugManager.IsDebugMode)
                    {
                        Debug.Log(errorMsg);
                    }
                    // An abort is reported with status OK and the message 'Aborted', and its log
                    // line is printed only in debug mode.
                    transaction.SetError(HttpStatusCode.OK, "Aborted");
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.OK, "Aborted"));
                    return false;
                // The connection timeout and the overall timeout come from MaxConnectTimeOut and
                // MaxRequestTimeOut. Both map to RequestTimeout (408), each with its own message.
                case HTTPRequestStates.ConnectionTimedOut:
                    errorMsg = string.Format("{0} connection timed out of request '{1}' ({2:0.000} secs) ",
                        caption, url, (DateTime.UtcNow - time).TotalSeconds);
                    Debug.LogWarning(errorMsg);
                    transaction.SetError(HttpStatusCode.RequestTimeout, "Connection timed out");
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.RequestTimeout, "Connection timed out"));
                    return false;
                case HTTPRequestStates.TimedOut:
                    errorMsg = string.Format("{0} timed out of request '{1}' ({2:0.000} secs)",
                        caption, url, (DateTime.UtcNow - time).TotalSeconds);
                    Debug.LogWarning(errorMsg);
                    transaction.SetError(HttpStatusCode.RequestTimeout, "Timed out");
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.RequestTimeout, "Timed out"));
                    return false;
                // Any other state reaching the callback is reported as SeeOther with 'Unknown
                // error'.
                default:
                    errorMsg = string.Format("{0} failed request '{1}' ({2:0.000} secs)",
                        caption, url, (DateTime.UtcNow - time).TotalSeconds);
                    Debug.LogWarning(errorMsg);
                    transaction.SetError(HttpStatusCode.SeeOther, "Unknown error");
                    EventSender.SendEvent<IHttpError>(onError, new HttpError(HttpStatusCode.SeeOther, "Unknown error"));
                    return false;
            }
        }

        /// <summary>
        /// Affects only requests built after this call, because ConfigureRequest reads the handler
        /// when Get or Post runs.
        /// </summary>
        public void SetGetHeadersHandler(Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler)
        {
            this.getHeadersHandler = getHeadersHandler;
        }

        /// <summary>
        /// Uses the same KB rule as Get but without a space: 1024 gives 1024/102.4 = 10, rounded to
        /// 10, then divided by 10 gives '1KB', while 1023 gives '1023B'.
        /// </summary>
        private static string DataLengthToString(long dataLength)
        {
            return dataLength >= 1024 ? string.Format("{0}KB", Mathf.RoundToInt(dataLength / 102.4f) / 10f) : string.Format("{0}B", dataLength);
        }

        private void Log(string message)
        {
            // All begin and end logs go through here and print only in debug mode; warnings and
            // errors are logged directly in every mode.
            if (DebugManager.IsDebugMode)
            {
                Debug.Log(message);
            }
        }
    }
}
