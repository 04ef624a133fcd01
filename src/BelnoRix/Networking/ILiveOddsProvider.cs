/*
 * Live odds over a socket connection. A provider is activated for one event key with callbacks,
 * its ActivationState reports Inactive, Activating or Active, it raises Activated and
 * connection-state changes, exposes its ILiveOddsData, and ends with Release. The controlled
 * variant adds Open, SetToken and a Released event that passes the provider itself.
 */
using System;
using System.Collections.Generic;
using UnityLibrary.Network;

namespace BelnoRix.Networking
{
    public enum LiveOddsProviderActivationState
    {
        Inactive,
        Activating,
        Active
    }

    public interface ILiveOdds
    {
        /// <summary>
        /// Odds kept as an integer fraction, for example Numerator 5 and Denominator 2 for 5/2.
        /// </summary>
        int Numerator { get; }
        int Denominator { get; }
    }

    public interface ILiveOddsData
    {
        event Action<IEnumerable<long>> CompetitorsChanged;
        /// <summary>
        /// Outer key is a long per competitor and inner key a float, while CurrentCompetitorsOdds
        /// keeps one odds per long key; CompetitorsChanged lists the long keys affected.
        /// </summary>
        IDictionary<long, IDictionary<float, ILiveOdds>> CompetitorsOdds { get; }
        IDictionary<long, ILiveOdds> CurrentCompetitorsOdds { get; }
    }

    public interface ILiveOddsProvider
    {
        event Action<SocketConnectionState> ConnectionStateChanged;
        event Action Activated;

        SocketConnectionState ConnectionState { get; }

        bool Activate(ISportEventKey eventKey, Action onSuccess, Action<string> onError);
        void Release();
        LiveOddsProviderActivationState ActivationState { get; }
        ILiveOddsData Data { get; }
    }

    public interface IControlledLiveOddsProvider : ILiveOddsProvider
    {
        event Action<IControlledLiveOddsProvider> Released;

        bool Open(Action onSuccess, Action<string> onError);

        void SetToken(string token);
    }
}
