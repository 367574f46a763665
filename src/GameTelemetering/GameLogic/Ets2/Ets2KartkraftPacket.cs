/*
 * Polls a named memory-mapped block every 100 ms and copies its first 88 bytes into an
 * Ets2Telemetry struct. It then turns speed, RPM, max RPM and gear into display text on one reused
 * PluginDateModel, which it publishes through MSGActionDel. ReadStart loops until ReadStop clears
 * _canRun. A missing mapping is retried silently, and other errors are logged and retried.
 */
using CyneMexTool;
using GameTelemetering.DeviceHelpers;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameTelemetering.GameLogic.Ets2
{
    /// <summary>
    /// ETS2/ATS 遥测插件的共享内存 "Local\Ets2TelemetryServer"（插件布局，Pack 1），到读取的字段为止
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Ets2Telemetry
    {
        public uint time;
        public uint paused;
        public uint ets2_telemetry_plugin_revision;
        public uint ets2_version_major;
        public uint ets2_version_minor;
        /// <summary>
        /// With Pack = 1 nothing is padded, so these four bytes at offsets 20–23 put speed at
        /// offset 24; the struct ends at 88.
        /// </summary>
        public byte padding1;
        public byte trailer_attached;
        public byte padding2;
        public byte padding3;
        public float speed;
        public float accelerationX;
        public float accelerationY;
        public float accelerationZ;
        public float coordinateX;
        public float coordinateY;
        public float coordinateZ;
        public float rotationX;
        public float rotationY;
        public float rotationZ;
        public int gear;
        public int gears;
        public int gearRanges;
        public int gearRangeActive;
        public float engineRpm;
        public float engineRpmMax;
    }

    /// <summary>
    /// 读取 ETS2/ATS 遥测共享内存，把车速、转速、最高转速和挡位发到仪表盘。
    /// ReadStart 在调用线程上循环，ReadStop 在其他线程调用。
    /// </summary>
    public class Ets2KartkraftPacket
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly USBConnectHelper _helper;
        private readonly PluginDateModel pluginDateModel = new PluginDateModel();
        private bool _canRun;

        public Ets2KartkraftPacket(USBConnectHelper helper)
        {
            _helper = helper;
        }

        public void ReadStart()
        {
            _canRun = true;
            // Opened on the first pass that finds the mapping, then reused; it is disposed only
            // after the loop ends.
            MemoryMappedFile file = null;
            var buffer = new byte[Marshal.SizeOf(typeof(Ets2Telemetry))];
            while (_canRun)
            {
                try
                {
                    file = file ?? MemoryMappedFile.OpenExisting("Local\\Ets2TelemetryServer");
                    // A fresh view each pass re-reads the current contents, and the view length
                    // equals the struct size.
                    using (var stream = file.CreateViewStream(0, buffer.Length))
                    {
                        stream.Read(buffer, 0, buffer.Length);
                    }
                    // Pinning holds the buffer at a fixed address while PtrToStructure copies from
                    // it.
                    var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                    var data = (Ets2Telemetry)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Ets2Telemetry));
                    handle.Free();
                    GetDataParser(data);
                }
                catch (FileNotFoundException)
                {
                    // 游戏或插件尚未运行
                }
                catch (Exception ex)
                {
                    _logger.Error("ETS2数据读取异常，ex:" + ex.Message);
                }
                // The pause runs after success and failure alike, so ReadStop takes effect within
                // roughly one 100 ms pause plus the current read.
                Thread.Sleep(100);
            }
            file?.Dispose();
        }

        public void ReadStop()
        {
            _canRun = false;
        }

        private void GetDataParser(Ets2Telemetry data)
        {
            // 车速为米/秒，乘 3.6 为公里/小时
            pluginDateModel.Speed = (data.speed * 3.6).ToString("0", new CultureInfo("en-US"));
            // The "0" format rounds to a whole number, and the fixed culture keeps the output
            // independent of the machine locale; for example 1499.6 gives "1500".
            pluginDateModel.RPM = data.engineRpm.ToString("0", new CultureInfo("en-US"));
            pluginDateModel.MaxRPM = data.engineRpmMax.ToString("0", new CultureInfo("en-US"));
            // Negative gears become "R", zero becomes "N" and others their number; for example -1
            // gives "R" and 4 gives "4".
            pluginDateModel.Gear = data.gear < 0 ? "R" : data.gear == 0 ? "N" : data.gear.ToString();
            // The same instance goes out each time, so a subscriber that keeps the reference sees
            // later frames overwrite its fields.
            MSGActionDel.SetRegionMSG(pluginDateModel);
        }
    }
}
