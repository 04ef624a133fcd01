/*
 * Loads data over HTTP into a class type T, returning an IDownloadTransaction for each request.
 * Download comes with and without a uint version, and Upload sends postData. Each has a short form
 * with one onLoaded callback and a long form with separate onSuccess and onError callbacks.
 * Headers are optional and default to null.
 */
using System;
using System.Collections.Generic;

namespace UnityLibrary.Network
{
    public interface IHttpLoader
    {
        IDownloadTransaction Download<T>(string url, uint version, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class;
        /// <summary>
        /// onDownloaded is an optional Func&lt;bool&gt; hook that defaults to null.
        /// </summary>
        IDownloadTransaction Download<T>(string url, uint version, Action<T> onSuccess, Action<IHttpError> onError, Func<bool> onDownloaded = null, IDictionary<string, string> headers = null) where T : class;

        IDownloadTransaction Download<T>(string url, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class;
        IDownloadTransaction Download<T>(string url, Action<T> onSuccess, Action<IHttpError> onError, Func<bool> onDownloaded = null, IDictionary<string, string> headers = null) where T : class;

        IDownloadTransaction Upload<T>(string url, byte[] postData, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class;
        IDownloadTransaction Upload<T>(string url, byte[] postData, Action<T> onSuccess, Action<IHttpError> onError, IDictionary<string, string> headers = null) where T : class;
    }
}
