/*
 * Session events expose a DateTime timestamp and must implement CompareTo so they can be ordered.
 */
using System;

namespace AiRAPI.Data.Session
{
    public interface ISessionEvent : IComparable<ISessionEvent>
    {
        DateTime Timestamp { get; }
    }
}
