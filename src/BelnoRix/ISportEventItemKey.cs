/*
 * Key of one item within an event; it is itself an ISportEventKey and also exposes its parent
 * EventKey and its ItemId.
 */
namespace BelnoRix
{
    using System;

    public interface ISportEventItemKey : ISportEventKey, IEquatable<ISportEventItemKey>, IEquatable<ISportEventKey>
    {
        long ItemId { get; }
        ISportEventKey EventKey { get; }
    }
}
