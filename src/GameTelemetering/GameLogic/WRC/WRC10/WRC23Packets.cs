/*
 * Byte-packed structs for EA SPORTS WRC UDP packets, each starting with the 12-byte WRC23Header.
 * The four-character code can therefore be read first to choose which struct the rest of the
 * packet maps into. A second namespace holds an empty marker interface.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace GameTelemetering.GameLogic.WRC.WRC10
{
    /// <summary>
    /// EA SPORTS WRC 的 UDP 包（按游戏遥测结构发送的顺序，Pack 1）：包头为四字符代码和包序号
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WRC23Header
    {
        /// <summary>
        /// The four code characters are stored as a uint, and packet_uid follows immediately at
        /// byte 4 because of Pack 1.
        /// </summary>
        public uint packet_4cc;
        public ulong packet_uid;

        /// <summary>
        /// 四字符代码，如 "SESU"
        /// </summary>
        public string Get4CC()
        {
            // GetBytes uses the machine's byte order, so on little-endian hosts the bytes come out
            // in their stored order.
            return Encoding.ASCII.GetString(System.BitConverter.GetBytes(packet_4cc));
        }
    }

    /// <summary>
    /// 赛段开始（SESS）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WRC23SessionStart
    {
        public WRC23Header header;
        public float shiftlights_rpm_start;
        public float shiftlights_rpm_end;
        /// <summary>
        /// Three single bytes sit between the floats at bytes 20 to 22, so with Pack 1
        /// vehicle_engine_rpm_max starts at byte 23.
        /// </summary>
        public byte vehicle_gear_index_neutral;
        public byte vehicle_gear_index_reverse;
        public byte vehicle_gear_maximum;
        public float vehicle_engine_rpm_max;
        public float vehicle_engine_rpm_idle;
        public double stage_length;
    }

    /// <summary>
    /// 赛段结束、暂停、继续（SESE、SESP、SESR）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WRC23SessionEvent
    {
        public WRC23Header header;
        public float stage_current_time;
        /// <summary>
        /// Starts at byte 16, after the 12-byte header and the 4-byte float.
        /// </summary>
        public double stage_current_distance;
    }

    public enum SessionState
    {
        Running,
        Paused,
    }
}

namespace GameTelemetering.GameLogic.WRC.WRC23
{
    /// <summary>
    /// WRC 数据包的标记接口
    /// </summary>
    public interface CMPacketBase
    {
    }
}
