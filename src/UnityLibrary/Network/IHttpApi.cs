/*
 * An HTTP API front with generic GET and POST calls that return an IDownloadTransaction. Each call
 * takes onValidate, which maps the response string to an IHttpError, plus onSuccess and onError
 * callbacks. It also exposes int timeout limits.
 */
using System;
using System.Collections.Generic;

namespace UnityLibrary.Network
{
    public enum HttpMethodType
    {
        Get,
        Post
    }

    public interface IHttpApi
    {
        int MaxRequestTimeOut { get; }
        int MaxConnectTimeOut { get; }
        int MaxLoginTimeOut { get; }

        IDownloadTransaction Get<T>(string url, Func<string, IHttpError> onValidate, Action<T> onSuccess, Action<IHttpError> onError) where T : class;
        IDownloadTransaction Post<TReq, TResp>(string url, TReq parameter, Func<string, IHttpError> onValidate, Action<TResp> onSuccess, Action<IHttpError> onError);

        /// <summary>
        /// The handler receives the HttpMethodType and returns the header dictionary for that
        /// method.
        /// </summary>
        void SetGetHeadersHandler(Func<HttpMethodType, IDictionary<string, string>> getHeadersHandler);
    }   
}
