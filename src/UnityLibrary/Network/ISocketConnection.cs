/*
 * A socket connection whose state moves among Closed, Opening, Open and Closing. Open and Close
 * take callbacks and SendMessage sends text. Events report state, text and binary messages, error
 * strings, and a uint with a string on close.
 */
using System;

namespace UnityLibrary.Network
{
    public enum SocketConnectionState
    {
        Closed,
        Opening,
        Open,
        Closing
    };

    public interface ISocketConnection
    {
        event Action<SocketConnectionState> StateChanged;
        event Action<string> Message;
        event Action<byte[]> BinaryMessage;
        event Action<string> Error;
        event Action<uint, string> Closed;

        SocketConnectionState State { get; }

        bool Open(Action onSuccess, Action<string> onError);
        bool Close(Action<uint, string> onClose);

        bool SendMessage(string message);
    }
}
