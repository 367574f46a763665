/*
 * The single command-line argument picks a start and stop delegate pair from a table. The USB
 * helper is then initialised and its channels and PWM values set, and a handler that prints speed,
 * RPM, gear and last lap is attached. After that the chosen reader starts with the same helper.
 * Pressing Enter stops the reader first and closes the USB connection after it.
 */
using System;
using System.Collections.Generic;
using CyneMex.Models.ChannelData;
using CyneMexTool;
using CyneMexTool.Model;
using GameTelemetering.DeviceHelpers;

namespace GameTelemetering.Start
{
    /// <summary>
    /// 启动：连接踏板，设置通道和震动强度，启动命令行指定的游戏读取器，打印仪表盘数据；回车停止。
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Keys match case-insensitively, so "ac" or "f1_23" also select a game. Only AC needs a
        /// lambda, because its start method takes an extra argument, passed here as 0.
        /// </summary>
        private static readonly Dictionary<string, (Action<USBConnectHelper> Start, Action Stop)> Games = new Dictionary<string, (Action<USBConnectHelper>, Action)>(StringComparer.OrdinalIgnoreCase)
        {
            ["AC"] = (helper => GameEntrance._getACSData(helper, 0), GameEntrance._acsDispose),
            ["ACC"] = (GameEntrance._getACCData, GameEntrance._accDispose),
            ["F1_2021"] = (GameEntrance._getF12021Data, GameEntrance._f12021DataDispose),
            ["F1_22"] = (GameEntrance._getF12022Data, GameEntrance._f12022DataDispose),
            ["F1_23"] = (GameEntrance._getF12023Data, GameEntrance._f12023DataDispose),
            ["RaceRoom"] = (GameEntrance._startListenRM, GameEntrance._raceroomDispose),
            ["WRC"] = (GameEntrance._startListenWRC10, GameEntrance._raceroomDisposeWRC),
            ["iRacing"] = (GameEntrance._getIRacingData, GameEntrance._IriracingdkDispose),
            ["rFactor2"] = (GameEntrance._getRf2Data, GameEntrance._rF2OperationDispose),
            ["DirtRally2"] = (GameEntrance._getDirtrally2, GameEntrance._dirtrally2Dispose),
            ["DirtRally1"] = (GameEntrance._getDirtrally1, GameEntrance._dirtrally1Dispose),
            ["ForzaHorizon5"] = (GameEntrance._getForzaHorizon5, GameEntrance._forzaHorizon5Dispose),
            ["AMS2"] = (GameEntrance._startListenAS2, GameEntrance._AS2Dispose),
            ["Kartkraft"] = (GameEntrance._getKartkraft, GameEntrance._kartkraftDispose),
            ["ETS2"] = (GameEntrance._getEts2, GameEntrance._getEts2Dispose),
        };

        private static int Main(string[] args)
        {
            // An argument count other than one, or an unknown name, prints the usage with every
            // key and exits with code 1.
            if (args.Length != 1 || !Games.TryGetValue(args[0], out var game))
            {
                Console.WriteLine("用法: GameTelemetering.Start <游戏>，游戏: " + string.Join(", ", Games.Keys));
                return 1;
            }

            var helper = USBConnectHelper.GetUSB();
            Console.WriteLine("等待踏板连接…");
            helper.Init();
            // 通道1到4：TC、ABS、打滑、抱死
            for (int channel = 1; channel <= 4; channel++)
            {
                AllChannel.SetChannelDdata(channel, channel);
            }
            // The chained assignment gives all five PWM settings the same value, 2.
            SystemParameter.PWMValue = SystemParameter.PWMValue2 = SystemParameter.PWMValue3 = SystemParameter.PWMValue4 = SystemParameter.PWMValue5 = 2;
            Console.WriteLine($"踏板 {CurrentConnectDevice.PadeTypeName}，游戏 {args[0]}，回车停止");

            // The handler is attached before Start, so no message raised after the reader starts
            // is missed by it.
            MSGActionDel.RegionMSG += model => Console.WriteLine($"Speed {model.Speed}  RPM {model.RPM}  Gear {model.Gear}  LastLap {model.LastLapTime}");
            // Set from the argument as typed, so its casing can differ from the table key, for
            // example "ac" instead of "AC".
            GameEntrance.GameName = args[0];
            game.Start(helper);

            // Returns when Enter is pressed. If input is already at its end, ReadLine returns null
            // at once, and the reader is stopped right away.
            Console.ReadLine();
            game.Stop();
            helper.CloseUSB();
            return 0;
        }
    }
}
