/*
 * Wraps a BestHTTP WebSocket with its own state, moving Closed to Opening to Open to Closing to
 * Closed, and re-raises the socket's callbacks as events. Open and Close accept one-shot callbacks
 * that are queued, deduplicated, and fired then cleared when the socket reports open, closed or an
 * error. Library handlers are attached once in the constructor and detached in the finalizer. An
 * error reported while Opening drops the state back to Closed so Open can be tried again.
 */
using System;
using System.Collections.Generic;
using BestHTTP.WebSocket;
using UnityEngine;

namespace UnityLibrary.Network
{
    public class SocketConnection : ISocketConnection
    {
        private BestHTTP.WebSocket.WebSocket socket;
        private string debugName;
        private SocketConnectionState state;
        /// <summary>
        /// Pending Open callbacks; both success and error lists are cleared together on open or on
        /// any error, while close callbacks survive errors and wait for the closed report.
        /// </summary>
        private List<Action> onOpenSuccess = new List<Action>();
        private List<Action<string>> onOpenError = new List<Action<string>>();
        private List<Action<uint, string>> onCloseSuccess = new List<Action<uint, string>>();

        /// <summary>
        /// Timeout is given in seconds, e.g. 30 becomes TimeSpan(0,0,30).
        /// </summary>
        public SocketConnection(Uri uri, int requestTimeout, string debugName)
        {
            this.debugName = debugName;
            socket = new WebSocket(uri);
            if (socket != null)
            {
                socket.OnOpen += OnSocketOpen;
                socket.OnMessage += OnSocketMessageReceived;
                socket.OnBinary += OnSocketBinaryMessageReceived;
                socket.OnClosed += OnSocketClosed;
                socket.OnError += OnSocketError;
                socket.OnErrorDesc += OnSocketErrorDesc;
                socket.InternalRequest.Timeout = new TimeSpan(0, 0, requestTimeout);
            }
        }

        public event Action<SocketConnectionState> StateChanged;
        public event Action<string> Message;
        public event Action<byte[]> BinaryMessage;
        public event Action<string> Error;
        public event Action<uint, string> Closed;

        public SocketConnectionState State
        {
            get { return state; }
            // Ignores assignments of the current value, so StateChanged fires only on real
            // transitions.
            private set
            {
                if (state == value)
                {
                    return;
                }

                state = value;
                UnityLibrary.Additions.EventSender.SendEvent(StateChanged, state);
            }
        }

        /// <summary>
        /// Requires both the tracked state and the library's own flag, so a socket the library
        /// already considers dropped reads as not open.
        /// </summary>
        public bool IsOpen
        {
            get { return State == SocketConnectionState.Open && socket != null && socket.IsOpen; }
        }

        /// <summary>
        /// Detaches all handlers first, then closes only when the tracked state is Open or Opening
        /// and the library still reports the socket open, passing no callback.
        /// </summary>
        ~SocketConnection()
        {
            if (socket != null)
            {
                socket.OnOpen -= OnSocketOpen;
                socket.OnMessage -= OnSocketMessageReceived;
                socket.OnBinary -= OnSocketBinaryMessageReceived;
                socket.OnClosed -= OnSocketClosed;
                socket.OnError -= OnSocketError;
                socket.OnErrorDesc -= OnSocketErrorDesc;
                if (state == SocketConnectionState.Open || state == SocketConnectionState.Opening)
                {
                    if (socket.IsOpen)
                    {
                        string error = string.Format("{0} is closing in destructor", debugName);
                        Debug.LogWarning(error);
                        Close(null);
                    }
                }
            }

            socket = null;
        }

        /// <summary>
        /// Only allowed from Closed; on refusal both the Error event and the given onError fire and
        /// false is returned. State becomes Opening before socket.Open so errors raised during
        /// opening take the Opening path. Passing the same delegate twice registers it once.
        /// </summary>
        public bool Open(Action onSuccess, Action<string> onError)
        {
            Debug.LogFormat("{0} opening '{1}'...", debugName, socket.InternalRequest.Uri);
            if (socket == null)
            {
                string error = string.Format("{0} can not be open because socket is null", debugName);
                Debug.LogWarning(error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                UnityLibrary.Additions.EventSender.SendEvent(onError, error);
                return false;
            }

            if (State != SocketConnectionState.Closed)
            {
                string error = string.Format("{0} can not be open because it should be closed", debugName);
                Debug.LogWarning(error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                UnityLibrary.Additions.EventSender.SendEvent(onError, error);
                return false;
            }

            State = SocketConnectionState.Opening;
            if (onSuccess != null && !onOpenSuccess.Contains(onSuccess))
            {
                onOpenSuccess.Add(onSuccess);
            }

            if (onError != null && !onOpenError.Contains(onError))
            {
                onOpenError.Add(onError);
            }

            socket.Open();
            return true;
        }

        /// <summary>
        /// Refuses unless IsOpen; failures go only to the Error event and the return value.
        /// </summary>
        public bool SendMessage(string message)
        {
            Debug.LogFormat("{0} sending '{1}'", debugName, UnityLibrary.Additions.EventSender.NormalizeMessage(message));
            if (socket == null)
            {
                string error = "Can not send message because socket is null";
                Debug.LogWarningFormat("{0} error: '{1}'", debugName, error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                return false;
            }

            if (!IsOpen)
            {
                string error = "Can not send message because socket is not open";
                Debug.LogWarningFormat("{0} error: '{1}'", debugName, error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                return false;
            }

            socket.Send(message);
            return true;
        }

        /// <summary>
        /// Refused when Closed or already Closing, so closing is allowed from Opening and Open.
        /// State becomes Closing before socket.Close.
        /// </summary>
        public bool Close(Action<uint, string> onClose)
        {
            Debug.LogFormat("{0} closing...", debugName);
            if (socket == null)
            {
                string error = string.Format("{0} can not be closed because socket is null", debugName);
                Debug.LogWarning(error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                return false;
            }

            if (State == SocketConnectionState.Closed)
            {
                string error = string.Format("{0} can not be closed because it is not open", debugName);
                Debug.LogWarning(error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                return false;
            }

            if (State == SocketConnectionState.Closing)
            {
                string error = string.Format("{0} can not be closed because it is already closing", debugName);
                Debug.LogWarning(error);
                UnityLibrary.Additions.EventSender.SendEvent(Error, error);
                return false;
            }

            State = SocketConnectionState.Closing;
            if (onClose != null && !onCloseSuccess.Contains(onClose))
            {
                onCloseSuccess.Add(onClose);
            }

            socket.Close();
            return true;
        }

        private void OnSocketOpen(WebSocket webSocket)
        {
            if (webSocket != null && webSocket.InternalRequest != null)
            {
                Debug.LogFormat("{0} '{1}' is open", debugName, webSocket.InternalRequest.Uri);
            }
            else
            {
                Debug.LogFormat("{0} is open", debugName);
            }

            State = SocketConnectionState.Open;

            // Copies and clears the lists before invoking, so a callback that calls Open or Close
            // again registers fresh callbacks that this loop neither wipes nor runs. Pending error
            // callbacks are discarded.
            List<Action> succeedActions = new List<Action>(onOpenSuccess);
            onOpenSuccess.Clear();
            onOpenError.Clear();
            foreach (var succeedAction in succeedActions)
            {
                UnityLibrary.Additions.EventSender.SendEvent(succeedAction);
            }

            succeedActions.Clear();
        }

        private void OnSocketMessageReceived(WebSocket webSocket, string message)
        {
            Debug.LogFormat("{0} received text message ({1}): '{2}'", debugName, DataLengthToString(message.Length), UnityLibrary.Additions.EventSender.NormalizeMessage(message));
            UnityLibrary.Additions.EventSender.SendEvent(Message, message);
        }

        private void OnSocketBinaryMessageReceived(WebSocket webSocket, byte[] message)
        {
            Debug.LogFormat("{0} received binary message ({1})", debugName, DataLengthToString(message.Length));
            UnityLibrary.Additions.EventSender.SendEvent(BinaryMessage, message);
        }

        private void OnSocketClosed(WebSocket webSocket, UInt16 code, string message)
        {
            if (webSocket != null && webSocket.InternalRequest != null)
            {
                Debug.LogFormat("{0} '{1}' is closed with {2} code: '{3}'", debugName, webSocket.InternalRequest.Uri, code, message);
            }
            else
            {
                Debug.LogFormat("{0} is closed with {1} code: '{2}'", debugName, code, message);
            }

            // Set before the callbacks run so a close callback can immediately call Open again.
            // Close callbacks fire first, then the general Closed event; the ushort code widens to
            // uint.
            State = SocketConnectionState.Closed;

            List<Action<uint, string>> succeedActions = new List<Action<uint, string>>(onCloseSuccess);
            onCloseSuccess.Clear();
            foreach (var succeedAction in succeedActions)
            {
                UnityLibrary.Additions.EventSender.SendEvent(succeedAction, code, message);
            }

            succeedActions.Clear();
            UnityLibrary.Additions.EventSender.SendEvent(Closed, code, message);
        }

        /// <summary>
        /// Ignored when there is neither an exception nor a server response. Otherwise builds one
        /// text from the exception message, the server status and message, or both, and forwards it
        /// to OnSocketErrorDesc.
        /// </summary>
        private void OnSocketError(WebSocket ws, Exception ex)
        {
            if (ex == null && (ws == null || ws.InternalRequest == null || ws.InternalRequest.Response == null))
            {
                return;
            }

            string errorMsg;
            if (ex != null && ws.InternalRequest.Response != null)
            {
                errorMsg = string.Format(
                    "{0}' - status code from Server: '{1}' and message: '{2}",
                    ex.Message,
                    ws.InternalRequest.Response.StatusCode,
                    ws.InternalRequest.Response.Message);
            }
            else if (ws.InternalRequest.Response != null)
            {
                errorMsg = string.Format(
                    "Status code from Server: '{0}' and message: '{1}",
                    ws.InternalRequest.Response.StatusCode,
                    ws.InternalRequest.Response.Message);
            }
            else
            {
                errorMsg = ex.Message;
            }

            OnSocketErrorDesc(ws, errorMsg);
        }

        private void OnSocketErrorDesc(WebSocket ws, string error)
        {
            // Only an error during Opening changes state, back to Closed so Open can be retried;
            // errors in other states leave state as it is.
            if (State == SocketConnectionState.Opening)
            {
                if (ws != null && ws.InternalRequest != null)
                {
                    Debug.LogWarningFormat("{0} '{1}' URL open error: '{2}'", debugName, ws.InternalRequest.Uri, error);
                }
                else
                {
                    Debug.LogWarningFormat("{0} open error: '{1}'", debugName, error);
                }

                State = SocketConnectionState.Closed;
            }
            else
            {
                Debug.LogWarningFormat("{0} error: '{1}'", debugName, error);
            }

            // All pending open callbacks are dropped and only the error ones are invoked, whatever
            // the state; close callbacks are kept.
            List<Action<string>> errorActions = new List<Action<string>>(onOpenError);
            onOpenSuccess.Clear();
            onOpenError.Clear();
            foreach (var errorAction in errorActions)
            {
                UnityLibrary.Additions.EventSender.SendEvent(errorAction, error);
            }

            errorActions.Clear();
            UnityLibrary.Additions.EventSender.SendEvent(Error, error);
        }

        /// <summary>
        /// Below 1024 bytes prints bytes; otherwise kilobytes to one decimal, e.g. 1536 gives
        /// 1536/102.4 = 15, rounded 15, /10 = "1.5KB", and 2000 gives 19.53, rounded 20, "2KB".
        /// </summary>
        private static string DataLengthToString(long dataLength)
        {
            return dataLength >= 1024 ? string.Format("{0}KB", Mathf.RoundToInt(dataLength / 102.4f) / 10f) : string.Format("{0}B", dataLength);
        }
    }
}
