namespace AiRAPI.Impl.Updater
{
    /// <summary>
    /// 各更新模块共用的更新器
    /// </summary>
    internal class DataUpdater
    {
    }
}
