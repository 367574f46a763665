/*
 * Wraps TimeSpan.FromMilliseconds so a millisecond count becomes a TimeSpan.
 */
using System;

namespace GameTelemetering.Utils
{
    public static class TimeTools
    {
        /// <summary>
        /// 毫秒转 TimeSpan
        /// </summary>
        public static TimeSpan TimeSpanFromMilliseconds(double milliseconds)
        {
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
