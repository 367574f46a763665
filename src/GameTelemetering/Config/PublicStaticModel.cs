/*
 * Holds per-game UDP port numbers as mutable statics; F1 2022 and WRC 2023 share the default
 * 20777.
 */
namespace GameTelemetering.Config
{
    /// <summary>
    /// 各游戏的 UDP 端口，默认为游戏常用端口，调用方可修改
    /// </summary>
    public static class PublicStaticModel
    {
        public static int PublicPortNumberiraForzaHorizon5 = 5300;
        public static int PublicPortNumberiraKartkraft = 5000;
        public static int PublicPortNumberF12022 = 20777;
        public static int PublicPortNumberWRC2023 = 20777;
    }
}
