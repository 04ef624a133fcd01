/*
 * Identifies an event by type, id and provider, with a validity flag and a long CompositeIdHash;
 * equality comes through IEquatable.
 */
using System;

namespace BelnoRix
{
    public interface ISportEventKey : IEquatable<ISportEventKey>
    {
        SportEventType EventType { get; }
        long EventId { get; }
        short ProviderId { get; }
        bool IsValid { get; }
        long CompositeIdHash { get; }
    }
}
