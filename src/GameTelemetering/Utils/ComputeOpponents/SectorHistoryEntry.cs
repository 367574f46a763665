/*
 * Holds per-lap sector timing in two opposite forms, keyed by 1-based sector index and serialized
 * with Newtonsoft attributes. SectorSplits stores each sector's own duration and sums them for a
 * cumulative time. SectorTimes stores cumulative time from lap start, subtracts neighbours for a
 * single sector, and reads the last sector as the lap time. Both store methods ignore null and
 * non-positive times and leave any existing entry in place.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameTelemetering.Utils.ComputeOpponents
{
    /// <summary>
    /// The millisecond property is computed from SectorTime and is written to JSON alongside it.
    /// </summary>
    public class SectorHistoryEntry
    {
        [JsonProperty]
        public int SectorIndex { get; internal set; }

        [JsonProperty]
        public TimeSpan SectorTime { get; internal set; }

        [JsonProperty]
        public double SectorTimeMS => SectorTime.TotalMilliseconds;
    }

    public class SectorSplitEntry
    {
        [JsonProperty]
        public int SectorIndex { get; internal set; }

        [JsonProperty]
        public TimeSpan SplitTime { get; internal set; }

        [JsonProperty]
        public double SplitTimeMS => SplitTime.TotalMilliseconds;
    }

    public class SectorSplits
    {
        public Dictionary<int, SectorSplitEntry> Data { get; } = new Dictionary<int, SectorSplitEntry>();

        public TimeSpan? GetSectorSplit(int sectorIndex)
        {
            if (Data.ContainsKey(sectorIndex))
            {
                return Data[sectorIndex].SplitTime;
            }
            return null;
        }

        /// <summary>
        /// Adds splits 1 through sectorIndex, so 30 s and 32 s give 62 s for sector 2. A single
        /// missing split returns null, and an index below 1 returns zero.
        /// </summary>
        public TimeSpan? GetSectorTime(int sectorIndex)
        {
            var time = TimeSpan.Zero;

            for (int i = 1; i <= sectorIndex; i++)
            {
                if (Data.ContainsKey(i))
                {
                    time += Data[i].SplitTime;
                }
                else
                {
                    return null;
                }
            }

            return time;
        }

        /// <summary>
        /// A null or non-positive time neither stores nor removes anything.
        /// </summary>
        public void SetSplit(int sindex, TimeSpan? time)
        {
            if (time != null && time.Value > TimeSpan.Zero)
            {
                Data[sindex] = new SectorSplitEntry()
                {
                    SectorIndex = sindex,
                    SplitTime = time.GetValueOrDefault(),
                };
            }
        }

        public TimeSpan? GetSectorTime(int sectorIndex, bool includePreviousSectors)
        {
            if (!includePreviousSectors)
            {
                return GetSectorSplit(sectorIndex);
            }
            else
            {
                return GetSectorTime(sectorIndex);
            }
        }

        internal void Clear()
        {
            Data.Clear();
        }
    }

    public class SectorTimes
    {
        /// <summary>
        /// Values are cumulative from lap start, not per-sector durations.
        /// </summary>
        public Dictionary<int, SectorHistoryEntry> Data { get; } = new Dictionary<int, SectorHistoryEntry>();

        /// <summary>
        /// Not written to JSON; GetLapTime reads it as the index of the final sector.
        /// </summary>
        [JsonIgnore]
        public int SectorsCount { get; set; }

        /// <summary>
        /// Takes each value as an already cumulative time, rounded to three decimals; a null
        /// becomes 0 and is then skipped.
        /// </summary>
        public static SectorTimes FromTimes(params double?[] milliseconds)
        {
            var result = new SectorTimes();

            result.SectorsCount = milliseconds.Length;

            for (int i = 0; i < milliseconds.Length; i++)
            {
                result.StoreStectorTime(i + 1, Math.Round(milliseconds[i].GetValueOrDefault(), 3));
            }

            return result;
        }

        /// <summary>
        /// Stores running sums, so 30000, 31000, null gives sector 1 at 30000 ms and sector 2 at
        /// 61000 ms. A missing or zero value blocks that sector and every later one.
        /// </summary>
        public static SectorTimes FromMillisecondsSplits(params double?[] milliseconds)
        {
            var result = new SectorTimes();

            result.SectorsCount = milliseconds.Length;

            for (int i = 0; i < milliseconds.Length; i++)
            {
                var takeMS = milliseconds.Take(i + 1).ToArray();
                var areAllNonZero = takeMS.All(j => j.HasValue && j.Value > 0);

                if (areAllNonZero) // All valid
                {
                    result.StoreStectorTime(i + 1, Math.Round(takeMS.Sum(j => j.Value), 3));
                }
            }

            return result;
        }
        /// <summary>
        /// Converts milliseconds to a TimeSpan and applies the same positive-only rule.
        /// </summary>
        public void StoreStectorTime(int sindex, double? milliseconds)
        {
            if (milliseconds != null && milliseconds > 0)
            {
                StoreStectorTime(sindex, 
                    TimeSpan.FromMilliseconds(milliseconds.Value)
                    );
             }
        }

        public void StoreStectorTime(int sindex, TimeSpan? time)
        {
            if (time != null && time.Value > TimeSpan.Zero)
            {
                Data[sindex] = new SectorHistoryEntry()
                {
                    SectorIndex = sindex,
                    SectorTime = time.GetValueOrDefault(),
                };
            }
        }

        /// <summary>
        /// Sector 1's duration is its cumulative time. Later sectors need both neighbours, so 30 s
        /// and 61 s give 31 s.
        /// </summary>
        public TimeSpan? GetSectorSplit(int sectorIndex)
        {
            if (sectorIndex == 1 && Data.ContainsKey(1))
            {
                return Data[1].SectorTime;
            }
            else if (sectorIndex > 1 && Data.ContainsKey(sectorIndex) && Data.ContainsKey(sectorIndex - 1))
            {
                return Data[sectorIndex].SectorTime - Data[sectorIndex - 1].SectorTime;
            }
            else
            {
                return null;
            }
        }

        public TimeSpan? GetLapTime()
        {
            return GetSectorTime(SectorsCount);
        }

        public TimeSpan? GetSectorTime(int sectorIndex)
        {
            if (Data.ContainsKey(sectorIndex))
            {
                return Data[sectorIndex].SectorTime;
            }
            else
            {
                return null;
            }
        }

        public TimeSpan? GetSectorTime(int sectorIndex, bool includePreviousSectors)
        {
            if (!includePreviousSectors)
            {
                return GetSectorSplit(sectorIndex);
            }
            else
            {
                return GetSectorTime(sectorIndex);
            }
        }

        internal void Clear()
        {
            Data.Clear();
        }

        /// <summary>
        /// Returns one past the highest stored index, so a lap with sectors 1 and 2 yields 3; with
        /// no entries it returns defaultValue.
        /// </summary>
        internal int? GetNextSector(int? defaultValue)
        {
            if (!Data.Any())
            {
                return defaultValue;
            }
            else
            {
                return Data.Max(i => i.Key + 1);
            }
        }

        /// <summary>
        /// Starts at -1; nothing in this class sets it.
        /// </summary>
        public int LapNumber { get; set; } = -1;
    }
}
