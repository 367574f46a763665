using System;
using System.Diagnostics;

namespace GameTelemetering.GameLogic.RRRE64.raceroom
{
    public static class Utilities
    {
        /// <summary>
        /// 米/秒 转 公里/小时
        /// </summary>
        public static float MpsToKph(float mps)
        {
            return mps * 3.6f;
        }

        /// <summary>
        /// 弧度/秒 转 转/分
        /// </summary>
        public static float RpsToRpm(float rps)
        {
            return rps * (60 / (2 * (float)Math.PI));
        }

        /// <summary>
        /// 是否有名为 RRRE64 的进程
        /// </summary>
        public static bool IsRrreRunning()
        {
            return Process.GetProcessesByName("RRRE64").Length > 0;
        }

        /// <summary>
        /// 秒转 TimeSpan；游戏用负值表示无数据，此时返回 fallback
        /// </summary>
        public static TimeSpan TimeSpanFromSeconds(float seconds, TimeSpan fallback)
        {
            return seconds < 0 ? fallback : TimeSpan.FromSeconds(seconds);
        }
    }
}
