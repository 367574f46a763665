namespace GameTelemetering.Models
{
    /// <summary>
    /// 开关设置
    /// </summary>
    public class SwitchAll
    {
    }
}
