/*
 * Polls the iRacing shared-memory map on a background thread and forwards a few live values: an
 * ABS flag to the device helper, and speed, RPM and gear text to MSGActionDel.SetRegionMSG.
 * StartGet sets a run flag and starts ReadLoop. StopGet clears the flag, and the loop exits after
 * its current 50 ms sleep and disposes the map. Each pass finds the newest data buffer by tick
 * count, rebuilds a name-to-offset table from the variable headers, and reads each wanted variable
 * at buffer offset plus variable offset.
 */
using CyneMexTool;
using GameTelemetering.DeviceHelpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace GameTelemetering.GameLogic.irsdk
{
    /// <summary>
    /// 读取 iRacing 共享内存 "Local\IRSDKMemMapFileName"（官方 irsdk 布局：文件头、变量头、轮换的数据缓冲区，取 tickCount 最大的一个），
    /// 按 BrakeABSactive 发送 ABS 开关，并把车速、转速和挡位发到仪表盘
    /// </summary>
    public class IrsdkPacket
    {
        private const string MapName = "Local\\IRSDKMemMapFileName";
        /// <summary>
        /// Bit 0 of the status word at header offset 4; when it is clear, Read sends nothing.
        /// </summary>
        private const int StatusConnected = 1;
        /// <summary>
        /// Size of each variable header; the 32-byte name is at +16 and the data offset at +4.
        /// </summary>
        private const int VarHeaderSize = 144;
        /// <summary>
        /// Buffer descriptors start at header byte 48 and are 16 bytes apart, with the tick count
        /// first and the buffer offset at +4.
        /// </summary>
        private const int VarBufOffset = 48;
        private const int VarBufSize = 16;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly USBConnectHelper _helper;
        /// <summary>
        /// This instance is reused on every pass, so each send carries the same object with updated
        /// strings.
        /// </summary>
        private readonly PluginDateModel pluginDateModel = new PluginDateModel();
        private bool _canRun;

        public IrsdkPacket(USBConnectHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// 在后台线程每 50 ms 读一次，直到 StopGet
        /// </summary>
        public void StartGet()
        {
            _canRun = true;
            // The thread is a background thread, so it does not keep the process alive on exit.
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        public void StopGet()
        {
            _canRun = false;
        }

        private void ReadLoop()
        {
            MemoryMappedFile file = null;
            while (_canRun)
            {
                try
                {
                    // The map is opened once and kept across passes, while a fresh view is created
                    // and disposed on each pass.
                    file = file ?? MemoryMappedFile.OpenExisting(MapName);
                    using (var view = file.CreateViewAccessor())
                    {
                        Read(view);
                    }
                }
                catch (FileNotFoundException)
                {
                    // 游戏尚未运行
                }
                catch (Exception ex)
                {
                    _logger.Error("iRacing数据读取异常，ex:" + ex.Message);
                }
                // The sleep runs after both success and errors, so a missing map is retried every
                // 50 ms.
                Thread.Sleep(50);
            }
            // The map stays open until the loop sees the cleared flag.
            file?.Dispose();
        }

        private void Read(MemoryMappedViewAccessor view)
        {
            if ((view.ReadInt32(4) & StatusConnected) == 0)
            {
                return;
            }
            // Header fields at 24, 28 and 32 hold the variable count, the start of the variable
            // headers and the number of rotating buffers.
            int numVars = view.ReadInt32(24);
            int varHeaderOffset = view.ReadInt32(28);
            int numBuf = view.ReadInt32(32);

            // 最新的缓冲区是 tickCount 最大的那个
            int newest = 0;
            // Example: ticks 10, 12 and 11 in buffers 0 to 2 leave newest = 1, and ties keep the
            // lower index. With numBuf 0 or 1, buffer 0 is used.
            for (int i = 1; i < numBuf; i++)
            {
                if (view.ReadInt32(VarBufOffset + i * VarBufSize) > view.ReadInt32(VarBufOffset + newest * VarBufSize))
                {
                    newest = i;
                }
            }
            int bufOffset = view.ReadInt32(VarBufOffset + newest * VarBufSize + 4);

            // The offset table is rebuilt on every pass, so a changed variable list is picked up.
            var offsets = new Dictionary<string, int>();
            var name = new byte[32];
            for (int i = 0; i < numVars; i++)
            {
                int header = varHeaderOffset + i * VarHeaderSize;
                view.ReadArray(header + 16, name, 0, name.Length);
                // Names are padded with zero bytes, which are trimmed before use as keys; a
                // repeated name overwrites the earlier entry.
                offsets[Encoding.ASCII.GetString(name).TrimEnd('\0')] = view.ReadInt32(header + 4);
            }

            // A variable name missing from the table throws KeyNotFoundException, which ReadLoop
            // logs before the next pass.
            _helper.SendDataByType("ABS", view.ReadByte(bufOffset + offsets["BrakeABSactive"]) != 0);

            int gear = view.ReadInt32(bufOffset + offsets["Gear"]);
            // Speed is multiplied by 3.6, so 25.0 becomes "90"; the "0" format with en-US rounds
            // to a whole number.
            pluginDateModel.Speed = (view.ReadSingle(bufOffset + offsets["Speed"]) * 3.6).ToString("0", new CultureInfo("en-US"));
            pluginDateModel.RPM = view.ReadSingle(bufOffset + offsets["RPM"]).ToString("0", new CultureInfo("en-US"));
            // Example: -1 shows "R", 0 shows "N", and 3 shows "3".
            pluginDateModel.Gear = gear < 0 ? "R" : gear == 0 ? "N" : gear.ToString();
            MSGActionDel.SetRegionMSG(pluginDateModel);
        }
    }
}
