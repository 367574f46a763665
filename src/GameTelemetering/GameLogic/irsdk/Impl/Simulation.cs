/*
 * Groups a CameraManager, a Telemetry record and a stack of EventType triggers. Each is created
 * once with the object, and the get-only properties never replace it.
 */
using System.Collections.Generic;
using AiRAPI.Data.Enums;
using GameTelemetering.GameLogic.irsdk.Impl.Camera;

namespace GameTelemetering.GameLogic.irsdk.Impl
{
    /// <summary>
    /// iRacing 模拟数据：镜头、遥测和待处理的事件触发
    /// </summary>
    internal class Simulation : ISimulation
    {
        public CameraManager CameraManager { get; } = new CameraManager();

        public Telemetry Telemetry { get; } = new Telemetry();

        /// <summary>
        /// Being a Stack, the most recently pushed trigger is popped first.
        /// </summary>
        public Stack<EventType> Triggers { get; } = new Stack<EventType>();
    }

    internal class Telemetry
    {
        public int CamGroupNumber { get; set; }

        /// <summary>
        /// 秒
        /// </summary>
        public double SessionTime { get; set; }

        public double ReplaySessionTime { get; set; }
    }
}
