/*
 * Holds one car's state for a single frame as plain public fields with no logic, so whatever fills
 * them decides what they mean and when they are valid. The fields fall into groups: identity,
 * positions, lap progress and times, gaps, pit bookkeeping, sectors, and placement relative to the
 * player. Most are nullable, so an unknown value stays distinct from zero. LastData chains each
 * frame's object to the one before it, and DeltaStore carries the car's distance-to-time log.
 */
using GameTelemetering.Utils.Delta;
using System;
using System.Drawing;

namespace GameTelemetering.Utils.ComputeOpponents
{
    /// <summary>
    /// 排行榜上的一辆车：游戏给出的数据和由 GameManagerBase 计算的差距、进站与分段数据
    /// </summary>
    public class Opponent
    {
        public string Id;
        public string Name;
        public string Initials;
        public string ShortName;
        public string CarName;
        public string CarClass;
        public bool IsPlayer;
        /// <summary>
        /// Starts true on every new instance, while the other plain bool fields start false.
        /// </summary>
        public bool IsConnected = true;
        /// <summary>
        /// 上一帧同一辆车的数据
        /// </summary>
        public Opponent LastData;

        public int Position;
        public int LivePosition;
        public int PositionInClass;
        public int? StartPosition;
        public int? StartPositionClass;
        public int? RacePositionGain;
        public int? RacePositionClassGain;

        public int? CurrentLap;
        public double? TrackPositionPercent;
        public double? TrackPositionPercentRaw;
        public double? CurrentLapHighPrecision;
        public DateTime? GuessedLapStartTime;
        public TimeSpan? CurrentLapTime;
        /// <summary>
        /// Not nullable, unlike most timing fields: an unset value reads as TimeSpan.Zero and can't
        /// be told apart from a stored zero.
        /// </summary>
        public TimeSpan BestLapTime;
        public TimeSpan LastLapTime;
        public double[] Coordinates;
        public double? Speed;
        /// <summary>
        /// Has no initializer, so it is null until something assigns a store, and callers must
        /// check before using it.
        /// </summary>
        public DeltaStore DeltaStore;

        public double? GaptoLeaderSimHub;
        public double? GaptoLeader;
        public double? GaptoPlayer;
        public double? GaptoClassLeader;
        public int? LapsToLeader;
        public int? LapsToPlayer;
        public int? LapsToClassLeader;
        public double? DeltaToBest;
        public double? DeltaToPlayer;

        public bool IsCarInPit;
        public bool IsCarInPitLane;
        public bool? IsCarInGarage;
        public int? PitCount;
        public TimeSpan? PitLastDuration;
        public double? PitEnterAtLap;
        public DateTime? PitEnterAtTime;
        public DateTime? PitOutAtTime;
        public double? PitOutAtLap;
        public TimeSpan? PitOutSince;
        public double? PitOutLapsDoneSince;
        public bool IsOutLap;
        public DateTime? StandingStillInPitLaneSince;
        public bool StandingStillInPitLane;

        public int? CurrentSector;
        public SectorTimes CurrentLapSectorTimes;
        public SectorTimes LastLapSectorTimes;
        public SectorTimes BestLapSectorTimes;
        public SectorSplits BestSectorSplits;
        public double? SplitDeltaSelf;
        public double? SplitDeltaBestLapOpponent;

        public PointF? RelativeCoordinatesToPlayer;
        public double? RelativeVectorLengthToPlayer;
        public double? RelativeVectorAngleToPlayer;
        public double? TrackPositionPercentToPlayer;
        public double? RelativeDistanceToPlayer;
        public double? RelativeGapToPlayer;
    }

    /// <summary>
    /// 差距的算法：按圈进度和最快圈估算，或按微分段记录的实际时间
    /// </summary>
    public enum SimhubGapMode
    {
        /// <summary>
        /// First member with value 0, so it is the default of an unassigned SimhubGapMode.
        /// </summary>
        Progress,
        MicroSectors,
    }
}
