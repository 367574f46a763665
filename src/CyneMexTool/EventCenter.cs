/*
 * Passes typed messages from publishers to listeners through one static table keyed by message
 * type. AddListener and RemoveListener rebuild the stored delegate under a lock. Broadcast reads
 * the delegate under the same lock and calls it after releasing it, so a callback can add or
 * remove listeners without deadlock.
 */
using System;
using System.Collections.Generic;

namespace CyneMexTool
{
    /// <summary>
    /// 消息类型
    /// </summary>
    public enum EventMSGType
    {
        /// <summary>
        /// TC/ABS/WheelSlip/lock 状态变化，数据为 CMDModel
        /// </summary>
        SetACCAndTV
    }

    /// <summary>
    /// 事件中心：按消息类型登记监听，Broadcast 把数据交给该类型的所有监听
    /// </summary>
    public static class EventCenter
    {
        /// <summary>
        /// Each value is a combined multicast delegate; removing the last listener leaves a null
        /// value under its key.
        /// </summary>
        private static readonly Dictionary<EventMSGType, Delegate> _listeners = new Dictionary<EventMSGType, Delegate>();

        public static void AddListener<T>(EventMSGType type, Action<T> callBack)
        {
            lock (_listeners)
            {
                _listeners.TryGetValue(type, out var listener);
                // Combining with a missing (null) entry returns callBack itself. Adding an Action
                // of a different T under the same type throws, because combined delegates must
                // share one type.
                _listeners[type] = Delegate.Combine(listener, callBack);
            }
        }

        public static void RemoveListener<T>(EventMSGType type, Action<T> callBack)
        {
            lock (_listeners)
            {
                if (_listeners.TryGetValue(type, out var listener))
                {
                    _listeners[type] = Delegate.Remove(listener, callBack);
                }
            }
        }

        public static void Broadcast<T>(EventMSGType type, T arg)
        {
            Delegate listener;
            lock (_listeners)
            {
                _listeners.TryGetValue(type, out listener);
            }
            (listener as Action<T>)?.Invoke(arg);
        }
    }
}
