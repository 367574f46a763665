/*
 * Builds a fresh SharedMedel for the player's car from one snapshot of the rF2 scoring, telemetry
 * and extended buffers. TrackPhase first reads session info and the player's scoring entry. It
 * then finds the telemetry entry with the same mID and copies its engine, fuel, velocity and tyre
 * values, using the Wheels helper for the per-wheel values. The only state kept between calls is
 * the last game phase, which is used to log phase changes. Each call starts from a default model,
 * so any field not set here stays zero or null.
 */
using GameTelemetering.GameLogic.rF2.rFactor2Data;
using GameTelemetering.ShareMedelInterface;
using NLog;

namespace GameTelemetering.GameLogic.rF2
{
    /// <summary>
    /// 由 rF2 的计分、遥测和扩展数据得出玩家车辆的共享数据，并记录比赛阶段的变化
    /// </summary>
    public class TransitionTracker
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts at 255, so the first logged call reports a change unless the current game phase
        /// is itself 255.
        /// </summary>
        private byte lastGamePhase = byte.MaxValue;

        /// <summary>
        /// 圈时单位为毫秒；游戏的 -1（无数据）记为 0。轮胎顺序：0 左前、1 右前、2 左后、3 右后，温度由开尔文换算为摄氏度。
        /// </summary>
        public SharedMedel TrackPhase(ref rF2Scoring scoring, ref rF2Telemetry telemetry, ref rF2Extended extended, rF2Graphics? graphics, bool logPhaseAndState)
        {
            var info = scoring.mScoringInfo;
            if (logPhaseAndState && info.mGamePhase != lastGamePhase)
            {
                _logger.Info($"rF2 比赛阶段：{lastGamePhase} -> {info.mGamePhase}");
            }
            // Updated even when logging is off, so turning logging on later reports only changes
            // made since the previous call.
            lastGamePhase = info.mGamePhase;

            var model = new SharedMedel { PlayerName = info.mPlayerName };
            model.AidSettings.Abs = extended.mPhysics.mAntiLockBrakes;
            model.AidSettings.Tc = extended.mPhysics.mTractionControl;
            if (info.mSectorFlag != null)
            {
                model.Flags.SectorYellow.Sector1 = info.mSectorFlag[0];
                model.Flags.SectorYellow.Sector2 = info.mSectorFlag[1];
                model.Flags.SectorYellow.Sector3 = info.mSectorFlag[2];
            }

            var player = rF2Operation.GetPlayerScoring(ref scoring);
            model.FinishStatus = player.mFinishStatus;
            model.Player.Flag = player.mFlag;
            model.LapTimePreviousSelf = player.mLastLapTime > 0 ? (float)(player.mLastLapTime * 1000) : 0f;
            // Time spent on the lap in progress: with mCurrentET 500.5 and mLapStartET 410.0 the
            // result is 90500 ms. If the clock has not yet passed the lap start, the result is 0.
            model.LapTimeCurrentSelf = info.mCurrentET > player.mLapStartET ? (float)((info.mCurrentET - player.mLapStartET) * 1000) : 0f;
            if (player.mLastLapTime > 0 && player.mBestLapTime > 0)
            {
                // Kept in seconds, not milliseconds: a last lap of 92.5 and a best lap of 91.8
                // give 0.7. When either time is missing the field stays 0.
                model.LapSpeedDifference = (float)(player.mLastLapTime - player.mBestLapTime);
            }

            for (int i = 0; i < telemetry.mNumVehicles; i++)
            {
                var vehicle = telemetry.mVehicles[i];
                // Telemetry entries are paired with the scoring player by mID, and an entry whose
                // wheel array was not marshalled is skipped. If nothing matches, the engine fields
                // stay 0 and IsDriving below is false.
                if (vehicle.mID != player.mID || vehicle.mWheels == null)
                {
                    continue;
                }
                model.Gear = vehicle.mGear;
                model.EngineRps = (float)vehicle.mEngineRPM;
                model.MaxEngineRps = (float)vehicle.mEngineMaxRPM;
                model.fuelRemaining = (float)vehicle.mFuel;
                model.SpeedLimiter = vehicle.mSpeedLimiter;
                model.frontBrakeBias = (float)vehicle.mRearBrakeBias;
                model.Player.LocalVelocity = new Vector3<double> { X = vehicle.mLocalVel.x, Y = vehicle.mLocalVel.y, Z = vehicle.mLocalVel.z };
                model.TirePressure = Wheels(vehicle.mWheels, w => w.mPressure);
                model.TireWear = Wheels(vehicle.mWheels, w => w.mWear);
                // Takes element 1 of the three-element temperature array, so 353.15 K becomes 80
                // °C.
                model.TireTemperature = Wheels(vehicle.mWheels, w => w.mTemperature[1] - 273.15);
                break;
            }

            model.IsDriving = model.EngineRps > 0;
            model.GamePaused = model.IsDriving ? 1 : 0;
            return model;
        }

        /// <summary>
        /// Reads indices 0 to 3 by position and narrows each double to float, so the array needs at
        /// least four entries. The rF2 wheel array is marshalled with exactly four.
        /// </summary>
        private static TireData<float> Wheels(rF2Wheel[] wheels, System.Func<rF2Wheel, double> value)
        {
            return new TireData<float>
            {
                FrontLeft = (float)value(wheels[0]),
                FrontRight = (float)value(wheels[1]),
                RearLeft = (float)value(wheels[2]),
                RearRight = (float)value(wheels[3]),
            };
        }
    }
}
