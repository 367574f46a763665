/*
 * Each call copies the camera group number into the camera manager and pushes a replay trigger
 * only when the replay state flips.
 */
using AiRAPI.Data.Enums;
using GameTelemetering.GameLogic.irsdk.Impl;
using GameTelemetering.GameLogic.irsdk.Impl.Camera;

namespace AiRAPI.Impl.Updater.Updater
{
    internal sealed class CameraUpdater : UpdaterModule
    {
        internal CameraUpdater(DataUpdater updater) : base(updater) { }

        internal void Update(Simulation sim)
        {
            var camMan = sim.CameraManager;
            camMan.CurrentGroupId = sim.Telemetry.CamGroupNumber;

            // Replay means session time leads replay time by more than 1.1: 100 and 98.5 count,
            // 100 and 99 do not.
            var isInReplay = sim.Telemetry.SessionTime - sim.Telemetry.ReplaySessionTime > 1.1;
            if (isInReplay == camMan.IsInReplay)
                return;

            camMan.IsInReplay = isInReplay;
            sim.Triggers.Push(isInReplay ? EventType.EnteringReplay : EventType.ExitingReplay);
        }
    }
}
