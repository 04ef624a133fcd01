/*
 * A network client that exposes its ClientState, Disconnected through Failed, and announces
 * changes through StateChanged.
 */
using System;

namespace UnityLibrary.Network
{
    public enum ClientState
    {
        Disconnected,
        Connecting,
        Connected,
        Failed
    }

    public interface IClient
    {
        event Action<ClientState> StateChanged;

        ClientState State { get; }

        bool IsServeUnavailable { get; }

        bool IsUsed { get; }
    }
}
