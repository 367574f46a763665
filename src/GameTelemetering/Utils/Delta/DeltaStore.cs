/*
 * Keeps two parallel lists, distances in ascending order and the game time at each, and StoreData
 * keeps them sorted and equal in length so that GetTimeAt's binary search holds.
 */
using System;
using System.Collections.Generic;

namespace GameTelemetering.Utils.Delta
{
    /// <summary>
    /// 记录一辆车行驶距离对应的游戏时间，用来查询它经过某一距离时的时间
    /// </summary>
    public class DeltaStore
    {
        private readonly List<double> distances = new List<double>();
        private readonly List<TimeSpan> times = new List<TimeSpan>();

        /// <summary>
        /// 距离比上一条记录大时追加；距离变小（重新开始）时丢弃其后的记录
        /// </summary>
        public void StoreData(double distance, TimeSpan gameTime)
        {
            int index = distances.BinarySearch(distance);
            if (index < 0)
            {
                index = ~index;
            }
            // Example: with distances 10, 20, 30, a new 15 gives index 1, so 20 and 30 are cut and
            // the list becomes 10, 15; an equal distance replaces its entry and drops everything
            // after it.
            distances.RemoveRange(index, distances.Count - index);
            times.RemoveRange(index, times.Count - index);
            distances.Add(distance);
            times.Add(gameTime);
        }

        /// <summary>
        /// 在相邻两条记录间按距离线性插值；距离超出记录范围时返回 null
        /// </summary>
        public TimeSpan? GetTimeAt(double distance)
        {
            int index = distances.BinarySearch(distance);
            if (index >= 0)
            {
                return times[index];
            }
            index = ~index;
            if (index == 0 || index == distances.Count)
            {
                return null;
            }
            double ratio = (distance - distances[index - 1]) / (distances[index] - distances[index - 1]);
            // Example: 100 at 10 s and 200 at 30 s give ratio 0.5 at 150, so 10 s + 10 s = 20 s;
            // the cast truncates the ticks. An empty store, or a distance outside the records,
            // returns null above.
            return times[index - 1] + TimeSpan.FromTicks((long)((times[index] - times[index - 1]).Ticks * ratio));
        }
    }
}
