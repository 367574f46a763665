namespace CyneMexTool.Model
{
    /// <summary>
    /// 系统参数，由调用方设置
    /// </summary>
    public static class SystemParameter
    {
        /// <summary>
        /// 踏板是否为新协议（col01 读 + col02 写）
        /// </summary>
        public static bool IsNewAgreement;
        /// <summary>
        /// 通道1到5的震动强度，新协议发送 (int)值 * 100
        /// </summary>
        public static double PWMValue;
        public static double PWMValue2;
        public static double PWMValue3;
        public static double PWMValue4;
        public static double PWMValue5;
        /// <summary>
        /// 是否按百分比显示
        /// </summary>
        public static bool blIsShowPercentage;
    }
}
