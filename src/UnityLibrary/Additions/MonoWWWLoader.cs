/*
 * Turns HTTP requests into Unity WWW downloads and uploads, and hands the decoded result to caller
 * callbacks. Each public Download or Upload overload maps to one call of Load with a fixed set of
 * flags. Load builds the WWW and wraps it in a Transaction, then starts the LoadWWW coroutine,
 * which waits for the response and decodes it by the requested type T. The Transaction handed back
 * and the running coroutine share one WWW, so clearing the transaction disposes the request and
 * makes the coroutine report an abort instead of a result.
 */
namespace UnityLibrary.Additions {
    using System.Net;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using UnityLibrary.Network;
    using UnityLibrary.Serialization;


    /// <summary>
    /// Registers itself as the singleton instance on Awake, so it must sit on a scene object before
    /// Instance is used to start requests.
    /// </summary>
    public class MonoWWWLoader : MonoBehaviourSingletone<MonoWWWLoader>, UnityLibrary.Network.IHttpLoader {

        //===============================================================================================================
        // Constants
        //===============================================================================================================

        private const uint DefaultVersion = 0;

        //===============================================================================================================
        // Unity events
        //===============================================================================================================

        private void Awake() {
            InitSingletone(this);
            // Coroutines started by Load run on this component, so the object is kept alive across
            // scene loads to stop pending requests from being cut off.
            DontDestroyOnLoad(gameObject);
        }

        //===============================================================================================================
        // IHttpLoader interface
        //===============================================================================================================

        public IDownloadTransaction Download<T>(string url, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class {
            // Single-callback form: callOnSuccessIfError is true, so on failure onLoaded still
            // runs with null and the caller always gets exactly one answer.
            return Load(url, DefaultVersion, null, onLoaded, null, true, false, null, headers);
        }

        /// <summary>
        /// Two-callback form: failures go only to onError. onDownloaded runs after a good response
        /// and before decoding; returning false skips decoding.
        /// </summary>
        public IDownloadTransaction Download<T>(string url, Action<T> onSuccess, Action<IHttpError> onError, Func<bool> onDownloaded = null, IDictionary<string, string> headers = null) where T : class {
            return Load(url, DefaultVersion, onDownloaded, onSuccess, onError, false, false, null, headers);
        }

        /// <summary>
        /// Versioned forms set isBufferable, which lets AssetBundle requests go through the Unity
        /// disk cache under this version number.
        /// </summary>
        public IDownloadTransaction Download<T>(string url, uint version, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class {
            return Load(url, version, null, onLoaded, null, true, true, null, headers);
        }

        public IDownloadTransaction Download<T>(string url, uint version, Action<T> onSuccess, Action<IHttpError> onError, Func<bool> onDownloaded = null, IDictionary<string, string> headers = null) where T : class {
            return Load(url, version, onDownloaded, onSuccess, onError, false, true, null, headers);
        }

        /// <summary>
        /// Upload forms pass postData, which makes the WWW send a POST body; they always use
        /// version 0 and never use the bundle cache.
        /// </summary>
        public IDownloadTransaction Upload<T>(string url, byte[] postData, Action<T> onLoaded, IDictionary<string, string> headers = null) where T : class {
            return Load(url, DefaultVersion, null, onLoaded, null, true, false, postData, headers);
        }

        public IDownloadTransaction Upload<T>(string url, byte[] postData, Action<T> onSuccess, Action<IHttpError> onError, IDictionary<string, string> headers = null) where T : class {
            return Load(url, DefaultVersion, null, onSuccess, onError, false, false, postData, headers);
        }

        //===============================================================================================================
        private IDownloadTransaction Load<T>(string url, uint version, Func<bool> onDownloaded, Action<T> onSuccess, Action<IHttpError> onError, bool callOnSuccessIfError, bool isBufferable, byte[] postData, IDictionary<string, string> headers) where T : class {
            // A null or empty URL gets no request: the error callback fires at once with
            // BadRequest, and null is returned in place of a transaction.
            if (!String.IsNullOrEmpty(url)) {
                string cacheKey = url;

                WWW www;
                ulong bytesUploaded = 0;
                // Only a versioned AssetBundle request uses LoadFromCacheOrDownload; headers and
                // postData are not passed on in this branch.
                if (isBufferable && AreTypesEqual<T, AssetBundle>()) {
                    www = WWW.LoadFromCacheOrDownload(cacheKey, (int)version);
                } else if (headers != null) {
                    // The headers are copied into a new Dictionary because this WWW constructor
                    // takes that concrete type; postData may be null here, making it a GET with
                    // headers.
                    www = new WWW(cacheKey, postData, new Dictionary<string, string>(headers));
                    if (postData != null) {
                        bytesUploaded = (ulong)postData.LongLength;
                    }
                } else if (postData != null) {
                    www = new WWW(cacheKey, postData);
                    bytesUploaded = (ulong)postData.LongLength;
                } else {
                    www = new WWW(cacheKey);
                }

                // bytesUploaded is the full body length, for example 512 for a 512-byte postData,
                // and is 0 for a body-less request.
                Transaction transaction = new Transaction(www, bytesUploaded);
                IEnumerator coroutine = LoadWWW(www, transaction, onDownloaded, onSuccess, onError, callOnSuccessIfError);
                StartCoroutine(coroutine);

                return transaction;
            } else {
                string message = String.Format("MonoWWWLoader<{0}> loading '{1}' failed due to URL is invalid", typeof(T).Name, url);
                Debug.LogWarning(message);

                EventSender.SendEvent(onError, new HttpError(HttpStatusCode.BadRequest, message));
                // Mirrors the coroutine's error paths so that single-callback callers get null
                // even when the URL check fails.
                if (callOnSuccessIfError) {
                    EventSender.SendEvent<T>(onSuccess, null);
                }
                return null;
            }
        }

        //===============================================================================================================
        private static IEnumerator LoadWWW<T>(WWW www, Transaction transaction, Func<bool> onDownloaded, Action<T> onSuccess, Action<IHttpError> onError, bool callOnSuccessIfError) where T : class {
            DateTime startTime = DateTime.UtcNow;
            if (www != null) {
                string url = www.url;

                // Yielding the WWW makes Unity resume this coroutine only after the request has
                // finished or failed.
                yield return www;
                // Clear on the transaction disposes the WWW and sets IsCleared, so after the wait
                // a cleared request is reported as aborted and its data is not read.
                if (!transaction.IsCleared) {
                    if (!String.IsNullOrEmpty(www.error)) {
                        string message = String.Format("MonoWWWLoader<{0}> loading '{1}' failed due to error: '{2}' ({3:0.000} secs)", typeof(T).Name, url, www.error, (DateTime.UtcNow - startTime).TotalSeconds);
                        Debug.LogWarning(message);

                        EventSender.SendEvent(onError, new HttpError(GetCodeFromError(www.error), message));
                        if (callOnSuccessIfError) {
                            EventSender.SendEvent<T>(onSuccess, null);
                        }
                    } else {
                        // onDownloaded acts as a gate: when it returns false, decoding is skipped
                        // and onSuccess gets null (the else branch below).
                        bool downloadCanceled = (onDownloaded != null) && !onDownloaded();
                        if (!downloadCanceled) {
                            if (AreTypesEqual<T, Texture2D>()) {
                                EventSender.SendEvent(onSuccess, www.texture as T);
                            } else if (typeof(T) == typeof(AssetBundle)) {
                                AssetBundle assetBundle = www.assetBundle;
                                if (downloadCanceled && assetBundle != null) {
                                    assetBundle.Unload(true);
                                } else if (assetBundle != null) {
                                    Debug.LogFormat("MonoWWWLoader loaded '{0}' AssetBundle to RAM", url);
                                }

                                EventSender.SendEvent(onSuccess, assetBundle as T);

                            } else if (AreTypesEqual<T, AudioClip>()) {
                                EventSender.SendEvent(onSuccess, www.GetAudioClip() as T);
                            } else if (AreTypesEqual<T, byte[]>()) {
                                EventSender.SendEvent(onSuccess, www.bytes as T);
                            } else if (AreTypesEqual<T, String>()) {
                                EventSender.SendEvent(onSuccess, www.text as T);
                            } else if (AreTypesEqual<T, long>() || AreTypesEqual<T, int>()) {
                                object numericRes = Convert.ChangeType(www.text, typeof(T));
                                EventSender.SendEvent(onSuccess, (T)numericRes);
                            } else {
                                // Only the JSON path catches exceptions; a parse failure turns
                                // into an error callback without a status code, plus null for
                                // single-callback callers.
                                try {
                                    T result = JsonSerializer.Deserialize<T>(www.text);
                                    EventSender.SendEvent(onSuccess, result);
                                } catch (Exception exc) {
                                    string message = String.Format("MonoWWWLoader<{0}> failed to deserialize response data to type: '{1}'", typeof(T).Name, exc);
                                    Debug.LogWarning(message);

                                    EventSender.SendEvent(onError, new HttpError(message));
                                    if (callOnSuccessIfError) {
                                        EventSender.SendEvent<T>(onSuccess, null);
                                    }
                                }
                            }
                        } else {
                            EventSender.SendEvent(onSuccess, null as T);
                        }
                    }
                } else {
                    // An abort is reported through onError with status OK, so handlers must read
                    // the message to tell an abort from a real HTTP failure.
                    string message = String.Format("MonoWWWLoader<{0}> aborted loading '{1}' ({2:0.000} secs)", typeof(T).Name, url, (DateTime.UtcNow - startTime).TotalSeconds);

                    EventSender.SendEvent(onError, new HttpError(HttpStatusCode.OK, message));
                    if (callOnSuccessIfError) {
                        EventSender.SendEvent<T>(onSuccess, null);
                    }
                }
            } else {
                string message = String.Format("MonoWWWLoader loading '{0}' failed due to URL is invalid ({1:0.000} secs)", www.url, (DateTime.UtcNow - startTime).TotalSeconds);
                Debug.LogWarning(message);

                EventSender.SendEvent(onError, new HttpError(HttpStatusCode.BadRequest, message));
                if (callOnSuccessIfError) {
                    EventSender.SendEvent<T>(onSuccess, null);
                }
            }
        }

        //===============================================================================================================
        private static HttpStatusCode GetCodeFromError(string error) {
            // Zero is not a named HttpStatusCode member; it stands for "no code found" and is
            // returned for null, empty or non-numeric errors.
            HttpStatusCode code = 0;

            if (String.IsNullOrEmpty(error)) {
                return code;
            }

            int numericLength = 0;
            for (; numericLength < error.Length; numericLength++) {
                if (!Char.IsDigit(error[numericLength])) {
                    break;
                }
            }

            // The digits must be followed by at least two more characters: "404 Not Found" gives
            // 404, while "404" alone or "404 " gives 0.
            if (numericLength > 0 && numericLength < (error.Length - 1)) {
                code = (HttpStatusCode)Convert.ToInt32(error.Substring(0, numericLength));
            }

            return code;
        }

        //===============================================================================================================
        private static bool AreTypesEqual<T1, T2>() {
            return typeof(T1) == typeof(T2);
        }

        //===============================================================================================================
        // Transaction class
        //===============================================================================================================

        private class Transaction : IDownloadTransaction {

            //===========================================================================================================
            // Variables
            //===========================================================================================================

            private bool isCleared;
            /// <summary>
            /// Holds the WWW error captured at Clear time, so Error still reports it after the WWW
            /// is disposed.
            /// </summary>
            private string error;
            /// <summary>
            /// Set once at construction and only shown through BytesUploaded after the request is
            /// done.
            /// </summary>
            private ulong bytesUploaded;

            //===========================================================================================================
            // Constructor
            //===========================================================================================================

            public Transaction(WWW www, ulong bytesUploaded) {
                WWW = www;
                this.bytesUploaded = Math.Max(0, bytesUploaded);
            }

            //===========================================================================================================
            // IDownloadTransaction interface
            //===========================================================================================================

            public event Action<IDownloadTransaction> Cleared;

            /// <summary>
            /// Clear captures the error, disposes the WWW, drops the reference and then raises
            /// Cleared; later reads of Progress and BytesDownloaded return 0, and IsDone returns
            /// true.
            /// </summary>
            public void Clear() {
                if (WWW != null) {
                    if (!String.IsNullOrEmpty(WWW.error)) {
                        error = WWW.error;
                    }
                    WWW.Dispose();
                }
                WWW = null;
                isCleared = true;
                EventSender.SendEvent<IDownloadTransaction>(Cleared, this);
            }

            public float Progress {
                get { return WWW != null ? WWW.progress : 0; }
            }

            public bool IsDone {
                get { return (WWW == null) || WWW.isDone; }
            }

            public string Error {
                // Before Clear this reads the live WWW error; after Clear it reads the copy saved
                // by Clear.
                get { return WWW != null ? WWW.error : error; }
            }

            public bool IsCleared {
                get { return isCleared; }
            }

            public ulong BytesDownloaded {
                get { return WWW != null ? (ulong)WWW.bytesDownloaded : 0; }
            }

            public ulong BytesUploaded {
                // Reports 0 while the request is in flight and the full body length once IsDone is
                // true, including after Clear.
                get { return IsDone ? bytesUploaded : 0; }
            }

            //===========================================================================================================
            // Properties
            //===========================================================================================================

            private WWW WWW {
                get;
                set;
            }
        }
    }
}
