/*
 * Tests the opponent and timing helpers by building StatusData, Opponent, DeltaStore, SectorTimes
 * and SectorSplits values in memory and checking what each helper derives from them. The gap tests
 * pass 80 and 5000 to each helper and pick the gap mode, so the same cars are checked both by lap
 * progress and against the distance/time samples recorded in a DeltaStore. Nothing is shared
 * between the tests.
 */
using GameTelemetering.Utils.ComputeOpponents;
using GameTelemetering.Utils.Delta;
using System;
using Xunit;

namespace GameTelemetering.Tests
{
    public class OpponentsTests
    {
        [Fact]
        public void StatusDataUnitsTrackCodeAndPitState()
        {
            // Only TrackName and TrackId are set here, so the first assert shows that TrackCode
            // and TrackIdWithConfig fall back to the bare name and id while TrackConfig is unset.
            var status = new StatusData<GameReaderCommon.GameData>(true, new GameReaderCommon.GameUnitSettings { LocalSpeedUnit = GameReaderCommon.LocalSpeedUnit.MPH })
            {
                TrackName = "Spa", TrackId = "spa", IsInPitLane = 1,
            };
            Assert.Equal(("MPH", "Spa", "spa"), (status.SpeedLocalUnit, status.TrackCode, status.TrackIdWithConfig));
            // Once a config is set, it is appended after a dash to both derived values: "Spa"
            // becomes "Spa-GP" and "spa" becomes "spa-GP".
            status.TrackConfig = "GP";
            Assert.Equal(("Spa-GP", "spa-GP"), (status.TrackCode, status.TrackIdWithConfig));
            // IsInPitLane = 1 is enough to make this true, while a status built from default
            // settings reports false.
            Assert.True(status.IsPitlimiterOrPitLane());
            Assert.False(new StatusData<GameReaderCommon.GameData>(new GameReaderCommon.GameUnitSettings()).IsPitlimiterOrPitLane());
        }

        /// <summary>
        /// Stores each (distance, seconds) pair in the order given, so the samples trace a lap that
        /// a gap lookup can interpolate along.
        /// </summary>
        private static DeltaStore Recorded(params (double distance, double seconds)[] samples)
        {
            var store = new DeltaStore();
            foreach (var (distance, seconds) in samples) store.StoreData(distance, TimeSpan.FromSeconds(seconds));
            return store;
        }

        [Fact]
        public void GapToLeaderByProgressAndByMicroSectors()
        {
            // The leader is 0.25 laps ahead of the car (3.5 against 3.25), and its samples put
            // 16000 at 98 s and 16500 at 102 s.
            var leader = new Opponent { CurrentLapHighPrecision = 3.5, DeltaStore = Recorded((16000, 98), (16500, 102)) };
            // LastData holds the previous gap of 7, which the helper keeps when it cannot compute
            // a new one.
            var car = new Opponent { CurrentLapHighPrecision = 3.25, LastData = new Opponent { GaptoLeaderSimHub = 7 } };

            // In Progress mode the expected 20 equals the 0.25-lap lead times the 80 passed in.
            GameManagerBaseGapHelpers.UpdateGapToLeader(SimhubGapMode.Progress, false, leader, car, 80, 5000, TimeSpan.Zero);
            Assert.Equal(20, car.GaptoLeaderSimHub.Value, 6);
            // The expected 2.5 fits the car at 3.25 × 5000 = 16250, halfway between the leader's
            // samples, which gives 100 s; 102.5 minus 100 leaves 2.5.
            GameManagerBaseGapHelpers.UpdateGapToLeader(SimhubGapMode.MicroSectors, true, leader, car, 80, 5000, TimeSpan.FromSeconds(102.5));
            Assert.Equal(2.5, car.GaptoLeaderSimHub.Value, 6);
            // Passing false instead of true in MicroSectors mode gives no new gap, so the previous
            // value of 7 is kept.
            GameManagerBaseGapHelpers.UpdateGapToLeader(SimhubGapMode.MicroSectors, false, leader, car, 80, 5000, TimeSpan.FromSeconds(102.5));
            Assert.Equal(7, car.GaptoLeaderSimHub);
            // a leader without lap progress leaves the gap unset
            GameManagerBaseGapHelpers.UpdateGapToLeader(SimhubGapMode.Progress, false, new Opponent(), car, 80, 5000, TimeSpan.Zero);
            Assert.Null(car.GaptoLeaderSimHub);
        }

        [Fact]
        public void PlayerRelativeGapByProgressAndByMicroSectors()
        {
            // The player has just crossed the line (0.05) and the car behind has not (0.95), so
            // the car behind sits 0.1 laps back across the start line.
            var player = new Opponent { TrackPositionPercent = 0.05, CurrentLapHighPrecision = 5.05, DeltaStore = Recorded((24000, 200), (25000, 204)) };
            var behind = new Opponent { TrackPositionPercent = 0.95, CurrentLapHighPrecision = 4.95 };

            GameManagerBaseGapHelpers.UpdatePlayerRelativeData(SimhubGapMode.Progress, player, true, behind, 80, 5000, TimeSpan.Zero);
            // 0.95 − 0.05 would be 0.9; the expected −0.1 shows the difference is wrapped across
            // the line, with a negative value meaning behind.
            Assert.Equal(-0.1, behind.TrackPositionPercentToPlayer.Value, 6);
            // Both values scale the 0.1-lap gap: 0.1 × 5000 = 500 distance and 0.1 × 80 = 8
            // seconds.
            Assert.Equal((500.0, 8.0), (behind.RelativeDistanceToPlayer, behind.RelativeGapToPlayer));

            // The expected 7 fits the car behind at 4.95 × 5000 = 24750, three quarters of the way
            // from 24000 (200 s) to 25000 (204 s), which gives 203 s; 210 − 203 = 7.
            GameManagerBaseGapHelpers.UpdatePlayerRelativeData(SimhubGapMode.MicroSectors, player, true, behind, 80, 5000, TimeSpan.FromSeconds(210));
            Assert.Equal(7.0, behind.RelativeGapToPlayer);
        }

        [Fact]
        public void SectorTimesAndSplits()
        {
            // The values are per-sector splits and the third is missing: sector 2's time is
            // cumulative (30 + 32 = 62 s), its split stays 32 s, and there is no lap time.
            var times = SectorTimes.FromMillisecondsSplits(30000, 32000, null);
            Assert.Equal((TimeSpan.FromSeconds(62), TimeSpan.FromSeconds(32)), (times.GetSectorTime(2).Value, times.GetSectorSplit(2).Value));
            Assert.Null(times.GetLapTime());
            // FromTimes takes cumulative times instead, so the third value of 91000 ms is the lap
            // time itself.
            Assert.Equal(TimeSpan.FromSeconds(91), SectorTimes.FromTimes(30000, 62000, 91000).GetLapTime());

            var splits = new SectorSplits();
            splits.SetSplit(1, TimeSpan.FromSeconds(30));
            splits.SetSplit(2, TimeSpan.FromSeconds(32));
            // A zero split does not replace the 32 s already stored, because sector 2 still reads
            // as 62 s below.
            splits.SetSplit(2, TimeSpan.Zero);
            Assert.Equal(TimeSpan.FromSeconds(62), splits.GetSectorTime(2));
            // Sector 3 was never set, so it has no cumulative time.
            Assert.Null(splits.GetSectorTime(3));
            // −190 degrees is wrapped by 360 to 170.
            Assert.Equal(170, GameManagerBaseMaths.NormalizeAngle(-190));
        }
    }
}
