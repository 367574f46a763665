using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.WRC.WRC10
{
    /// <summary>
    /// WRC（Kylotonn）共享内存 "Local\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg" 的结构，到读取的字段为止
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WrcTelemetry
    {
        public uint sequence_number;
        public float engine_rpm;
        public float engine_max_rpm;
        public int gear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] acceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] suspension_position;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] unknown;
    }
}
