/*
 * Supplies the current UTC time and a Changed event for listeners.
 */
using System;

namespace UnityLibrary.Network
{
    public interface IDateTimeProvider
    {
        event Action Changed;
        DateTime UtcNow { get; }
    }
}
