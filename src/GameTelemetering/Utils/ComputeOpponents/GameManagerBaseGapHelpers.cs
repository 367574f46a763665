/*
 * Computes, for one opponent per call, its gap to the leader and its relative gap and distance to
 * the player, and writes the results into that opponent's fields. In MicroSectors mode with
 * updateDelta set, a gap comes from another car's DeltaStore: the time that car passed the
 * distance where the compared car now is, taken against guessedElaspedGameTime. With updateDelta
 * off, the previous value is copied from LastData. In other modes the gap is estimated from lap
 * fractions times referenceBestLapTime. UpdatePlayerRelativeGapMicroSectors reads
 * TrackPositionPercentToPlayer, which UpdatePlayerRelativeData sets first.
 */
using System;
using System.Runtime.CompilerServices;

namespace GameTelemetering.Utils.ComputeOpponents
{
    public static class GameManagerBaseGapHelpers
    {
        /// <summary>Updates the delta gap of an opponent to the leader of the pack.</summary>
        public static void UpdateGapToLeader(SimhubGapMode simhubGapMode, bool updateDelta, Opponent leader, Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                if (updateDelta)
                {
                    // The distance is laps including the fraction times track length, so 3.25 laps
                    // on a 5000 m track looks up 16250 m in the leader's store.
                    TimeSpan? leaderTime = leader.DeltaStore?.GetTimeAt(i.CurrentLapHighPrecision.Value * trackLength);
                    if (leaderTime.HasValue)
                    {
                        // If the leader passed this distance at 100 s and the game time is now 103
                        // s, the gap is 3 s. When no time is found, nothing is written and the old
                        // gap stays.
                        i.GaptoLeaderSimHub = 0.0 - (leaderTime.Value - guessedElaspedGameTime).TotalSeconds;
                        return;
                    }
                }
                else
                {
                    // No delta update on this call, so the last computed gap is reused; it becomes
                    // null when there is no LastData.
                    i.GaptoLeaderSimHub = i.LastData?.GaptoLeaderSimHub;
                    return;
                }
            }
            else if (i.CurrentLapHighPrecision.HasValue && referenceBestLapTime > 0.0)
            {
                // Needs CurrentLapHighPrecision on the leader, else the gap is null. For example,
                // leader at 3.50, opponent at 3.25 and a best lap of 80 s give a 20 s gap.
                i.GaptoLeaderSimHub = leader.CurrentLapHighPrecision * referenceBestLapTime - i.CurrentLapHighPrecision * referenceBestLapTime;
            }
        }

        /// <summary>Updates the player relative gap (ahead or behind) of an opponent.</summary>
        public static void UpdatePlayerRelativeData(SimhubGapMode simhubGapMode, Opponent player, bool updateDelta, Opponent i, double referenceBestLapTime, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            i.TrackPositionPercentToPlayer = WoteverCommon.Extensions.MathExtensions.ShortestDifferencePercent(player.TrackPositionPercent.Value, i.TrackPositionPercent.Value);
            // A TrackPositionPercentToPlayer of 0.02 on a 5000 m track gives -100.0 m.
            i.RelativeDistanceToPlayer = 0.0 - Math.Round(i.TrackPositionPercentToPlayer.Value * trackLength, 2);
            if (simhubGapMode == SimhubGapMode.MicroSectors)
            {
                if (updateDelta)
                {
                    UpdatePlayerRelativeGapMicroSectors(player, i, trackLength, guessedElaspedGameTime);
                    return;
                }
                i.RelativeGapToPlayer = i.LastData?.RelativeGapToPlayer;
                return;
            }
            // With 0.1 and an 90 s reference lap this gives -9.0 s.
            i.RelativeGapToPlayer = 0.0 - Math.Round(i.TrackPositionPercentToPlayer.Value * referenceBestLapTime, 3);
        }

        public static void UpdatePlayerRelativeGapMicroSectors(Opponent player, Opponent i, double trackLength, TimeSpan guessedElaspedGameTime)
        {
            if (i.TrackPositionPercentToPlayer < 0.0)
            {
                // Puts the opponent's lap fraction on the player's lap, then steps back whole laps
                // until it is not ahead of the player: player 5.30, opponent 7.80 gives 5.80, then
                // 4.80. A point at or below zero means the player never passed it, and nothing is
                // written.
                double opponentPoint = Math.Truncate(player.CurrentLapHighPrecision.Value) + i.CurrentLapHighPrecision.Value % 1.0;
                while (opponentPoint > player.CurrentLapHighPrecision && opponentPoint > 0.0)
                {
                    opponentPoint -= 1.0;
                }
                if (opponentPoint > 0.0)
                {
                    TimeSpan? playerTime = player.DeltaStore?.GetTimeAt(opponentPoint * trackLength);
                    if (playerTime.HasValue)
                    {
                        i.RelativeGapToPlayer = 0.0 - Math.Round((playerTime.Value - guessedElaspedGameTime).TotalSeconds, 3);
                    }
                }
                return;
            }
            // Same lookup with roles swapped: the player's fraction placed on the opponent's lap,
            // searched in the opponent's store, with a positive sign.
            double playerPoint = Math.Truncate(i.CurrentLapHighPrecision.Value) + player.CurrentLapHighPrecision.Value % 1.0;
            while (playerPoint > i.CurrentLapHighPrecision && playerPoint > 0.0)
            {
                playerPoint -= 1.0;
            }
            if (playerPoint > 0.0)
            {
                TimeSpan? opponentTime = i.DeltaStore?.GetTimeAt(playerPoint * trackLength);
                if (opponentTime.HasValue)
                {
                    i.RelativeGapToPlayer = Math.Round((opponentTime.Value - guessedElaspedGameTime).TotalSeconds, 3);
                }
            }
        }
    }
}
