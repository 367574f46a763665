/*
 * Forwards each dashboard model from a reader to every RegionMSG subscriber, synchronously on the
 * caller's thread; with no subscribers it does nothing.
 */
using System;

namespace CyneMexTool
{
    /// <summary>
    /// 仪表盘消息委托：读取器调用 SetRegionMSG，订阅 RegionMSG 的一方收到数据
    /// </summary>
    public static class MSGActionDel
    {
        public static event Action<PluginDateModel> RegionMSG;

        public static void SetRegionMSG(PluginDateModel model)
        {
            RegionMSG?.Invoke(model);
        }
    }
}
