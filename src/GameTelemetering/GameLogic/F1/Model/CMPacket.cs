/*
 * Declares an empty class and an empty interface, both without members.
 */
namespace GameTelemetering.GameLogic.F1.Model
{
    /// <summary>
    /// 跟随车辆的数据快照基类
    /// </summary>
    public class CMPacket
    {
    }

    public interface CMPacketBase
    {
    }
}
