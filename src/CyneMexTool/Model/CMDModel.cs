namespace CyneMexTool.Model
{
    /// <summary>
    /// 踏板指令状态变化的广播内容
    /// </summary>
    public class CMDModel
    {
        /// <summary>
        /// TC / ABS / WheelSlip / lock
        /// </summary>
        public string DataType;
        public bool flag;
        /// <summary>
        /// "1" 开 / "0" 关
        /// </summary>
        public string CmdData;
    }
}
