/*
 * Byte-packed layout of the WRC telemetry block read from shared memory: unsigned counters and
 * Int32 values, then fixed-size inline float arrays of three or four elements.
 */
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.WRC.WRC10
{
    /// <summary>
    /// WRC（Kylotonn）共享内存 "Local\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg" 的结构（游戏遥测补丁发布的 96 字节结构）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WrcTelemetry
    {
        public uint sequence_number;
        public uint version;
        public int gear;
        /// <summary>
        /// Each ByValArray is copied inline at its declared length, 12 bytes for three floats or 16
        /// for four.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] acceleration;
        public int engine_idle_rpm;
        public int engine_max_rpm;
        public int engine_rpm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspension_travel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspension_position;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] unknown;
    }
}
