namespace CyneMexTool.Model
{
    /// <summary>
    /// 当前连接的设备型号
    /// </summary>
    public static class CurrentConnectDevice
    {
        /// <summary>
        /// 踏板型号 CPP / CPPLite / CPP-Pro
        /// </summary>
        public static string PadeType;
        public static string PadeTypeName;
        /// <summary>
        /// 支架型号
        /// </summary>
        public static string EVAType;
        /// <summary>
        /// 方向盘型号
        /// </summary>
        public static string WheelType;
    }
}
