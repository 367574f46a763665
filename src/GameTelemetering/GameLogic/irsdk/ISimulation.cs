namespace GameTelemetering.GameLogic.irsdk
{
    /// <summary>
    /// iRacing 模拟数据的对外接口
    /// </summary>
    public interface ISimulation
    {
    }
}
