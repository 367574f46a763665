using System;
using System.Runtime.CompilerServices;

namespace GameTelemetering.Utils.ComputeOpponents
{
    public static class GameManagerBaseGapHelpers
    {
        /// <summary>Updates the delta gap of an opponent to the leader of the pack.</summary>
        public static void UpdateGapToLeader(SimhubGapMode simhubGapMode, bool updateDelta, GameTelemetering.Utils.ComputeOpponents.Opponent leader, GameTelemetering.Utils.ComputeOpponents.Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            // Micro-sector mode reads the leader's recorded time at the opponent's current
            // distance and can reuse the previous frame's value. Any other mode estimates the gap
            // from lap progress.
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                // If the leader's delta store gives no time at that distance, the method ends
                // without touching GaptoLeaderSimHub, so the previous value stays.
                if (updateDelta)
                {
                    // Lap progress times track length gives the distance into the recording. For
                    // example, 3.25 laps on a 5000 track is a lookup at 16250.
                    TimeSpan? nullable = leader.DeltaStore?.GetTimeAt(i.CurrentLapHighPrecision.Value * trackLength);
                    if (nullable.HasValue)
                    {
                        // Equals elapsed time minus the time the leader was at that point. For
                        // example, leader there at 100 s and now 102.5 s gives a 2.5 s gap.
                        i.GaptoLeaderSimHub = new double?(0.0 - (nullable.Value - guessedElaspedGameTime).TotalSeconds);
                        return;
                    }
                }
                else
                {
                    // Delta updates are skipped on this call, so the previous frame's gap is
                    // carried over, or null if there was no previous frame.
                    i.GaptoLeaderSimHub = i.LastData?.GaptoLeaderSimHub;
                    return;
                }
            }
            else if (i.CurrentLapHighPrecision.HasValue && referenceBestLapTime > 0.0)
            {
                double? nullable3;
                if (!leader.CurrentLapHighPrecision.HasValue)
                {
                    nullable3 = new double?();
                }
                else
                {
                    nullable3 = new double?(leader.CurrentLapHighPrecision.GetValueOrDefault() * referenceBestLapTime);
                }
                double? nullable2 = nullable3;
                double? nullable7 = i.CurrentLapHighPrecision;
                double num = referenceBestLapTime;
                double? nullable4;
                if (!nullable7.HasValue)
                {
                    nullable4 = new double?();
                }
                else
                {
                    nullable4 = new double?(nullable7.GetValueOrDefault() * num);
                }
                // Needs CurrentLapHighPrecision on the leader, else the gap is null. For example,
                // leader at 3.50, opponent at 3.25 and a best lap of 80 s give a 20 s gap.
                i.GaptoLeaderSimHub = nullable2 - nullable4;
            }
        }

        /// <summary>Updates the player relative gap (ahead or behind) of an opponent.</summary>
        public static void UpdatePlayerRelativeData(SimhubGapMode simhubGapMode, GameTelemetering.Utils.ComputeOpponents.Opponent player, bool updateDelta, GameTelemetering.Utils.ComputeOpponents.Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            GameTelemetering.Utils.ComputeOpponents.Opponent opponent = i;
            double? nullable = player.TrackPositionPercent;
            double num = nullable.Value;
            nullable = i.TrackPositionPercent;
            opponent.TrackPositionPercentToPlayer = new double?(WoteverCommon.Extensions.MathExtensions.ShortestDifferencePercent(num, nullable.Value));
            opponent = i;
            double num2 = 0.0;
            nullable = i.TrackPositionPercentToPlayer;
            // Sign is flipped and the result is in track-length units, rounded to two decimals.
            opponent.RelativeDistanceToPlayer = new double?(num2 - Math.Round(nullable.Value * trackLength, 2));
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                if (updateDelta)
                {
                    GameTelemetering.Utils.ComputeOpponents.GameManagerBaseGapHelpers.UpdatePlayerRelativeGapMicroSectors(player, i, trackLength, guessedElaspedGameTime);
                    return;
                }
                i.RelativeGapToPlayer = i.LastData?.RelativeGapToPlayer;
                return;
            }
            opponent = i;
            double num3 = 0.0;
            nullable = i.TrackPositionPercentToPlayer;
            // Fallback gap: the track fraction to the player times the reference best lap, sign
            // flipped, rounded to milliseconds.
            opponent.RelativeGapToPlayer = new double?(num3 - Math.Round(nullable.Value * referenceBestLapTime, 3));
        }

        /// <summary>
        /// The delta store of whoever is behind is used: the player's when the opponent is behind,
        /// otherwise the opponent's.
        /// </summary>
        public static void UpdatePlayerRelativeGapMicroSectors(GameTelemetering.Utils.ComputeOpponents.Opponent player, GameTelemetering.Utils.ComputeOpponents.Opponent i, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            double? nullable = i.TrackPositionPercentToPlayer;
            double num = 0.0;
            double d;
            if (nullable.GetValueOrDefault() < num & nullable.HasValue)
            {
                nullable = player.CurrentLapHighPrecision;
                double num2 = Math.Truncate(nullable.Value);
                nullable = i.CurrentLapHighPrecision;
                // Puts the opponent's lap fraction on the player's lap count, then steps back
                // whole laps until the point is not ahead of the player. For example, player at
                // 5.2 and opponent fraction 0.8 give 5.8, then 4.8.
                double num3 = num2 + nullable.Value % 1.0;
                while (num3 > player.CurrentLapHighPrecision && num3 > 0.0)
                {
                    num3 -= 1.0;
                }
                // A non-positive point is before any recorded lap, so the gap is left as it was.
                if (num3 > 0.0)
                {
                    TimeSpan? nullable2 = player.DeltaStore?.GetTimeAt(num3 * trackLength);
                    if (nullable2.HasValue)
                    {
                        i.RelativeGapToPlayer = new double?(0.0 - Math.Round((nullable2.Value - guessedElaspedGameTime).TotalSeconds, 3));
                    }
                }
                return;
            }
            nullable = i.CurrentLapHighPrecision;
            double num4 = Math.Truncate(nullable.Value);
            nullable = player.CurrentLapHighPrecision;
            // Mirror of the branch above, putting the player's fraction on the opponent's lap
            // count.
            d = num4 + nullable.Value % 1.0;
            while (d > i.CurrentLapHighPrecision && d > 0.0)
            {
                d -= 1.0;
            }
            if (d > 0.0)
            {
                TimeSpan? nullable3 = i.DeltaStore?.GetTimeAt(d * trackLength);
                if (nullable3.HasValue)
                {
                    i.RelativeGapToPlayer = new double?(Math.Round((nullable3.Value - guessedElaspedGameTime).TotalSeconds, 3));
                }
            }
        }
    }
}
