/*
 * Extends HttpClient with helpers that parse response text through serializers taken from a
 * per-client pool, inside a read transaction. The transaction is committed when handling succeeds
 * and rolled back otherwise. The synchronous GET and POST helpers wrap a handler that returns
 * bool. The asynchronous ones wrap a handler that reports through a continuation, and they end the
 * transaction on the main thread before passing the combined result on. Overloads taking an
 * IHttpTransactionStackRequest use that request's callbacks, which ties the parse to a transaction
 * stack. The static Update helpers load one named or indexed value and log a warning when it
 * fails.
 */
namespace UnityLibrary.Network
{
    using System;
    using UnityLibrary.Additions;
    using UnityLibrary.Serialization;

    using UnityEngine;

    public abstract class SerializableHttpClient : HttpClient
    {
        /// <summary>
        /// Each serializer taken from this pool by the Begin methods is handed back through
        /// EndReadingSerializer or EndReadingTransaction.
        /// </summary>
        protected DataSerializerPool serializerPool = new DataSerializerPool();

        protected SerializableHttpClient()
        {
        }

        protected bool BeginReadingSerializer(string data, out IControlledDataSerializer serializer)
        {
            serializer = serializerPool.OccupyAndBeginReadingSerializer(data);
            // A false result means the pool gave no serializer, so there is nothing to free.
            return serializer != null;
        }

        protected bool BeginReadingTransaction(string data, out IDataSerializeTransaction transaction, out IControlledDataSerializer serializer)
        {
            serializer = serializerPool.OccupyAndBeginReadingSerializer(data);
            // The serializer can be non-null while the transaction is null. The caller must still
            // pass it to EndReadingTransaction, which frees it.
            transaction = serializer != null ? serializer.BeginTranaction() : null;
            return transaction != null;
        }

        protected void EndReadingSerializer(IControlledDataSerializer serializer)
        {
            serializerPool.FreeSerializer(serializer);
        }

        /// <summary>
        /// The serializer is freed first, in every case, before the transaction is settled. With
        /// success true the result is Commit's outcome, so a failed commit gives false. With
        /// success false the transaction is rolled back and false is returned. A null transaction
        /// gives false.
        /// </summary>
        protected bool EndReadingTransaction(IControlledDataSerializer serializer, IDataSerializeTransaction transaction, bool success)
        {
            EndReadingSerializer(serializer);
            if (transaction == null)
                return false;
            if (success)
                return transaction.Commit();
            else
                transaction.Rollback();
            return success;
        }

        protected static bool Update(IReadDataSerializer serializer, string name, string debugName, IReadDataSerializable serializable)
        {
            // A null target is reported as a warning and false rather than an exception.
            if (serializable == null) {
                var error = string.Format("Client failed to load '{0}' due to null IDataSerializable for it", name);
                Debug.LogWarning(error);
                return false;
            }
            
            try {
                // Exceptions thrown while loading are caught below and turned into a warning and
                // false, so this overload does not pass them on.
                if (!DataSerializableHelper.Load(serializer, serializable, name)) {
                    string error;
                    if(!string.IsNullOrEmpty(debugName))
                        error = string.Format("Client failed to update '{0}'", debugName);
                    else
                        error = string.Format("Client failed to update data");
                    Debug.LogWarning(error);
                    return false;
                }
            } catch (Exception ex) {
                string error;
                if (string.IsNullOrEmpty(debugName))
                    error = string.Format("Client failed to load '{0}' due to error: '{1}'", name, ex);
                else
                    error = string.Format("Client failed to update '{0}' due to '{1}' loading error: '{2}'", debugName, name, ex);
                Debug.LogWarning(error);
                return false;                   
            }
            return true;
        }

        protected static bool Update(IReadDataSerializer serializer, string name, string debugName, Func<IDataSerializer, bool> dataSerializableDelegate)
        {
            // This overload has no try/catch, so an exception thrown inside LoadSerializable or
            // the delegate reaches the caller.
            if (dataSerializableDelegate == null) {
                string error;
                if (string.IsNullOrEmpty(debugName))
                    error = string.Format("Client failed to load '{0}' due to error: 'null IDataSerializable'", name);
                else
                    error = string.Format("Client failed to update '{0}' due to '{1}' loading error: 'null IDataSerializable'", debugName, name);
                Debug.LogWarning(error);
                return false;                   
            }
            if (!DataSerializableHelper.LoadSerializable(serializer, name, dataSerializableDelegate)) {
                string error;
                if(!string.IsNullOrEmpty(debugName))
                    error = string.Format("Client failed to update '{0}'", debugName);
                else
                    error = string.Format("Client failed to update data");
                Debug.LogWarning(error);
                return false;
            }
            return true;
        }

        protected static bool Update(IReadDataSerializer serializer, int index, string debugName, Func<IDataSerializer, bool> dataSerializableDelegate)
        {
            if (dataSerializableDelegate == null) {
                string error;
                if (string.IsNullOrEmpty(debugName))
                    error = string.Format("Client failed to load data[{0}] due to error: 'null IDataSerializable'", index);
                else
                    error = string.Format("Client failed to update '{0}' due to data[{1}] loading error: 'null IDataSerializable'", debugName, index);
                Debug.LogWarning(error);
                return false;                   
            }
            // Unlike the named overload, this one also passes debugName on to the loader.
            if (!DataSerializableHelper.LoadSerializable(serializer, index, dataSerializableDelegate, debugName)) {
                string error;
                if(!string.IsNullOrEmpty(debugName))
                    error = string.Format("Client failed to update '{0}'", debugName);
                else
                    error = string.Format("Client failed to update data");
                Debug.LogWarning(error);
                return false;
            }
            return true;
        }

        protected IDownloadTransaction DoGetWithSerializer(string command, string name, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true)
        {
            // Uses the client's AppURL as the base address.
            return DoGetWithSerializer(AppURL, command, name, onValidate, onResponce, onSuccess, onError, logoutOnFail);
        }

        protected IDownloadTransaction DoGetWithSerializer(string url, string command, string name, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true)
        {
            return DoGet<string>(url, command, name, onValidate, (txt) => {
                IDataSerializeTransaction transaction;
                IControlledDataSerializer serializer;
                // If the transaction cannot begin, the handler is skipped. A null handler counts
                // as success, so the result rests on the commit alone.
                bool ok = BeginReadingTransaction(txt, out transaction, out serializer) && (onResponce == null || onResponce(serializer));
                return EndReadingTransaction(serializer, transaction, ok);
            }, onSuccess, onError, logoutOnFail);
        }

        protected IDownloadTransaction DoAsyncGetWithSerializer(string url, string command, string name, Func<string, IHttpError> onValidate, IHttpTransactionStackRequest request, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            // The request's response callback stores the serializer and the continuation and marks
            // the request Completed. The read transaction therefore stays open, and the serializer
            // stays occupied, until the stack calls Finish or the request is aborted.
            return DoAsyncGetWithSerializer(url, command, name, onValidate, request.GetOnResponceCallback<IReadDataSerializer>(), request.GetOnSuccessCallback(), request.GetOnErrorCallback(), logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoAsyncGetWithSerializer(string url, string command, string name, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            return DoAsyncGetWithSerializer(url, command, name, onValidate, (IReadDataSerializer d, Action<bool> callback) => {
                // The synchronous handler's result is passed to the continuation at once, on
                // whichever thread delivered the response.
                callback.SendEvent(onResponce == null || onResponce(d));
            }, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoAsyncGetWithSerializer(string url, string command, string name, Func<string, IHttpError> onValidate, Action<IReadDataSerializer, Action<bool>> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            return DoAsyncGet<string>(url, command, name, onValidate, (txt, callback) => {
                // With no handler, no serializer is taken and the response counts as handled.
                if (onResponce == null) {
                    callback.SendEvent(true);
                } else {
                    IControlledDataSerializer serializer;
                    IDataSerializeTransaction transaction;
                    bool ok = BeginReadingTransaction(txt, out transaction, out serializer);
                    if (ok) {
                        // The handler may call its continuation from any thread, so ending the
                        // transaction and freeing the serializer are moved to the main thread. For
                        // example, res true with a failed commit reports false; res false rolls
                        // back and reports false.
                        onResponce(serializer, (res) => {
                            EventSender.SendMainThreadEvent(() => {
                                var result = EndReadingTransaction(serializer, transaction, res);
                                callback.SendEvent(res && result);
                            });
                        });
                    } else {
                        // When the transaction cannot begin, the end step still runs on the main
                        // thread so that a serializer that was taken goes back to the pool; the
                        // result reported is false.
                        EventSender.SendMainThreadEvent(() => {
                            var result = EndReadingTransaction(serializer, transaction, ok);
                            callback.SendEvent(ok && result);
                        });
                    }
                }
            }, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoAsyncPostWithSerializer<TReq>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            // The bool handler is adapted to the continuation form, calling its continuation
            // straight away with the handler's result.
            return DoAsyncPostWithSerializer<TReq>(command, name, data, onValidate, (IReadDataSerializer d, Action<bool> callback) => {
                callback.SendEvent(onResponce == null || onResponce(d));
            }, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoAsyncPostWithSerializer<TReq>(string command, string name, TReq data, Func<string, IHttpError> onValidate, IHttpTransactionStackRequest request, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            // The request supplies all three callbacks, so the outcome is reported only through
            // the request and its transaction stack.
            return DoAsyncPostWithSerializer<TReq>(command, name, data, onValidate, request.GetOnResponceCallback<IReadDataSerializer>(), request.GetOnSuccessCallback(), request.GetOnErrorCallback(), logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoAsyncPostWithSerializer<TReq>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Action<IReadDataSerializer, Action<bool>> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            // This follows the same path as the asynchronous GET helper. No url is passed here, so
            // the address comes from the DoAsyncPost overload taking only a command.
            return DoAsyncPost<TReq, string>(command, name, data, onValidate, (txt, callback) => {
                if (onResponce == null) {
                    callback.SendEvent(true);
                } else {
                    IDataSerializeTransaction transaction;
                    IControlledDataSerializer serializer;
                    bool ok = BeginReadingTransaction(txt, out transaction, out serializer);
                    if (ok) {
                        onResponce(serializer, (res) => {
                            EventSender.SendMainThreadEvent(() => {
                                var result = EndReadingTransaction(serializer, transaction, res);
                                callback.SendEvent(res && result);
                            });
                        });
                    } else {
                        EventSender.SendMainThreadEvent(() => {
                            var result = EndReadingTransaction(serializer, transaction, ok);
                            callback.SendEvent(ok && result);
                        });
                    }
                }
            }, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoPostWithSerializer<TReq>(string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            // Uses the client's AppURL as the base address.
            return DoPostWithSerializer<TReq>(AppURL, command, name, data, onValidate, onResponce, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }

        protected IDownloadTransaction DoPostWithSerializer<TReq>(string url, string command, string name, TReq data, Func<string, IHttpError> onValidate, Func<IReadDataSerializer, bool> onResponce, Action onSuccess, Action<IHttpError> onError, bool logoutOnFail = true, string abortableGroup = null, bool abortable = false)
        {
            return DoPost<TReq, string>(url, command, name, data, onValidate, (txt) => {
                IDataSerializeTransaction transaction;
                IControlledDataSerializer serializer;
                bool ok = BeginReadingTransaction(txt, out transaction, out serializer);
                // The handler runs only when the transaction began; a null handler counts as
                // success.
                ok = ok && (onResponce == null || onResponce(serializer));
                // The result is the commit's outcome, so a failed commit returns false.
                ok = EndReadingTransaction(serializer, transaction, ok);
                // This warning is logged for any false result, whether the transaction could not
                // begin, the handler failed or the commit failed.
                if(!ok)
                    Debug.LogWarning(string.Format("Client '{0}' transaction failed due to failet to initialize IReadDataSerializer", command));
                return ok;
            }, onSuccess, onError, logoutOnFail, abortableGroup, abortable);
        }
    }
}
