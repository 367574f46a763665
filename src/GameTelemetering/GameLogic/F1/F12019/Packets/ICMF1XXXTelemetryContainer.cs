namespace GameTelemetering.GameLogic.F1.F12019.Packets
{
    /// <summary>
    /// 各年份 F1 遥测容器（保存每类数据包的最新一份）
    /// </summary>
    public interface ICMF1XXXTelemetryContainer
    {
    }
}
