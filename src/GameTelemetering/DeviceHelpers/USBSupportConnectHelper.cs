/*
 * Keeps one shared connection to HID devices matching one vendor and product id, and writes
 * commands to that connection either directly or through a background loop that drains a command
 * dictionary. GetUSB builds the instance under a lock, and the constructor and ReBuild pass id
 * arrays to a USBConnect and call UsbConnect. Init waits for GetUsb, opens every device in
 * hidDevices and, only when exactly one is present, hooks its events, stores it, records the
 * connected device type and starts the send thread. Callers add entries to Dic_CMD while locking
 * it, and the thread writes each queued value and then removes its key. CloseUSB stops the loop
 * and closes the device.
 */
using CyneMexTool.Model;
using HidLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;

namespace GameTelemetering.DeviceHelpers
{
    public class USBSupportConnectHelper
    {
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly object _lock = new object();

        /// <summary>
        /// Queue of pending commands that the send thread drains. Keys compare by array reference,
        /// so two arrays with equal bytes are separate entries. Writers must lock Dic_CMD, because
        /// the thread enumerates it under that lock.
        /// </summary>
        public Dictionary<byte[], byte[]> Dic_CMD = new Dictionary<byte[], byte[]>();
        /// <summary>
        /// Scratch collection used by the send thread to hold keys until enumeration has finished.
        /// </summary>
        public Dictionary<byte[], byte[]> Dic_CMDLS = new Dictionary<byte[], byte[]>();
        public bool[] lastFlag = new bool[5];

        private static USBSupportConnectHelper _helper;
        private USBConnect _connect;
        private HidDevice hidDevice;
        private HidDevice hidDeviceRead;
        public List<string> Pathes => _connect.path;
        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;
        /// <summary>
        /// The last array written by SendMessage(byte[]), compared by reference, not by content.
        /// </summary>
        private byte[] lastSentMessage;
        /// <summary>
        /// Stop flag for the send loop; CloseUSB sets it and ReBuild clears it.
        /// </summary>
        private bool bl_IsStopThread;
        private System.Threading.Thread sendThread;

        private USBSupportConnectHelper()
        {
            _connect = new USBConnect
            {
                vid = new[] { 0x3544 },
                pid = new[] { 0x0006 },
            };
            _logger.Info($"初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect("支架");
        }

        public static USBSupportConnectHelper GetUSB()
        {
            lock (_lock)
            {
                if (_helper == null)
                {
                    _helper = new USBSupportConnectHelper();
                }
            }

            return _helper;
        }

        /// <summary>
        /// 是否打开
        /// </summary>
        public bool IsOpen => hidDevice != null && hidDevice.IsOpen;
        /// <summary>
        /// 是否连接
        /// </summary>
        public bool GetUsb => _connect.GetUsb;
        /// <summary>
        /// 是否连接
        /// </summary>
        public bool IsConnected => hidDevice != null && hidDevice.IsConnected;
        /// <summary>
        /// 是否Hid3上启动
        /// </summary>
        public bool ReadOnlyIsOpen => hidDeviceRead != null && hidDeviceRead.IsOpen;
        /// <summary>
        /// 是否Hid3连接
        /// </summary>
        public bool ReadOnlyIsConnected => hidDeviceRead != null && hidDeviceRead.IsConnected;

        // 初始化
        public void Init()
        {
            _logger.Info($"USBConnect状态:{_connect.GetUsb}");
            // Blocks with no timeout until GetUsb is true.
            while (_connect.GetUsb == false)
            {
                System.Threading.Thread.Sleep(1000);
            }

            if (_connect.hidDevices.Count >= 1)
            {
                foreach (var item in _connect.hidDevices)
                {
                    _logger.Info($"_connect._hidDeviceMain.OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite)");
                    item.OpenDevice();
                    // With two or more matching devices, all of them are opened but none is bound,
                    // so hidDevice stays null and no send thread starts.
                    if (_connect.hidDevices.Count == 1 && item.IsOpen && !_connect.AddEvent)
                    {
                        try
                        {
                            _logger.Info("支架注册事件");
                            item.Inserted += _hidDeviceMain_Inserted;
                            item.Removed += _hidDeviceMain_Removed;
                            item.MonitorDeviceEvents = true;
                            hidDevice = item;
                            _connect.AddEvent = true;
                            // Writes to a static model value that other code can read.
                            CurrentConnectDevice.EVAType = "M-DVF";
                            // A loop still running from before a quick CloseUSB and ReBuild goes on.
                            if (sendThread == null || !sendThread.IsAlive)
                            {
                                sendThread = new System.Threading.Thread(SendMessageTHread) { IsBackground = true };
                                sendThread.Start();
                            }
                        }
                        catch (Exception)
                        {
                            // Unlike errors elsewhere in this class, a binding error here reaches
                            // Init's caller.
                            throw;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 重新初始化
        /// </summary>
        public void ReBuild()
        {
            // Clearing GetUsb makes the next Init wait for this new connect attempt.
            _connect.GetUsb = false;
            _connect.vid = new[] { 0x3544 };
            _connect.pid = new[] { 0x0006 };
            _logger.Info($" 重新初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect("支架");
            // Clearing the flag lets a loop that is still running keep going, or lets the next
            // Init start a new one.
            bl_IsStopThread = false;
        }

        //获取报文
        public void GetMessage(HidLibrary.ReadReportCallback callback)
        {
            try
            {
                // If no device is bound, the null access throws here, and the exception is caught
                // and logged below.
                var capabilities = hidDevice.Capabilities.InputReportByteLength;
                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{capabilities}");
                if (capabilities <= 0)
                {
                    _logger.Error("This device has no Input Report support!");
                    return;
                }
                hidDevice.ReadReport(callback);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _logger.Error("_connect._hidDeviceMain.ReadReport error");
                _logger.Error(ex);
            }

        }
        //获取报文
        public void NewGetMessage(HidLibrary.ReadReportCallback callback)
        {
            try
            {
                // hidDeviceRead is not assigned anywhere in this class, so this read fails and the
                // error is logged below.
                var capabilities = hidDeviceRead.Capabilities.InputReportByteLength;
                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{capabilities}");
                if (capabilities <= 0)
                {
                    _logger.Error("This device has no Input Report support!");
                    return;
                }
                hidDeviceRead.ReadReport(callback);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _logger.Error("_connect._hidDeviceMain.ReadReport error");
                _logger.Error(ex);
            }

        }
        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string message, bool isClear = false)
        {
            _logger.Debug($@"向设备发送命令：{message}");
            SendMessage(Encoding.ASCII.GetBytes(message), isClear);
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isClear"></param>
        public void SendMessage(byte[] message, bool isClear = false)
        {
            try
            {
                if (hidDevice != null && hidDevice.IsOpen)
                {
                    if (isClear)
                    {
                        // The optional ASCII "clear" report is written with 50 ms pauses around
                        // it, and it does not reset lastSentMessage.
                        System.Threading.Thread.Sleep(50);

                        HidReport DataRep_clear = hidDevice.CreateReport();
                        DataRep_clear.ReportId = 0x01;
                        DataRep_clear.Data = Encoding.ASCII.GetBytes(@"clear");
                        hidDevice.WriteReport(DataRep_clear, 1000);
                        System.Threading.Thread.Sleep(50);
                        _logger.Debug("=========================发送 clear===========================================");
                    }
                    // The same array instance sent twice in a row is written only once, while a
                    // new array with identical bytes is written again.
                    if (message != lastSentMessage)
                    {
                        lastSentMessage = message;
                        HidReport DataRep = hidDevice.CreateReport();
                        DataRep.ReportId = 0x01;
                        DataRep.Data = message;
                        hidDevice.WriteReport(DataRep, 1000);
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error($@"发送数据出错");
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Each pass locks Dic_CMD, writes every value that is not the same instance as the one
        /// just written, and then removes every key it saw, including keys whose values were
        /// skipped as duplicates.
        /// </summary>
        private void SendMessageTHread()
        {
            // Local to the thread, so duplicate suppression here is separate from SendMessage's
            // lastSentMessage.
            byte[] lastSentValue = null;
            while (!bl_IsStopThread)
            {
                try
                {
                    // Cleared outside the lock, because only this thread touches Dic_CMDLS.
                    Dic_CMDLS.Clear();
                    lock (Dic_CMD)
                    {
                        foreach (KeyValuePair<byte[], byte[]> item in Dic_CMD)
                        {
                            if (item.Value != lastSentValue)
                            {
                                lastSentValue = item.Value;
                                HidReport DataRep = hidDevice.CreateReport();
                                DataRep.ReportId = 0x01;
                                DataRep.Data = item.Value;
                                hidDevice.WriteReport(DataRep, 1000);
                                // Leaves 10 ms between consecutive command writes.
                                System.Threading.Thread.Sleep(10);
                            }
                            if (!Dic_CMDLS.ContainsKey(item.Key))
                            {
                                Dic_CMDLS.Add(item.Key, item.Value);
                            }
                        }
                        // Keys are removed after enumeration, because changing Dic_CMD during its
                        // foreach would throw InvalidOperationException.
                        foreach (var item in Dic_CMDLS)
                        {
                            Dic_CMD.Remove(item.Key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If a write throws part way through, no keys are removed, so the entries
                    // already written stay queued and are tried again on the next pass.
                    _logger.Error(ex);
                }
                // A pass therefore runs roughly every 100 ms plus the time its writes take.
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Removes spaces and parses each pair of characters as hex, so "0A 1F" becomes {0x0A,
        /// 0x1F}. With odd lengths, the trailing digit is dropped: for "ABC" the buffer has 1 byte,
        /// and the Substring at index 2 throws and is caught, giving {0xAB}. A pair that is not
        /// valid hex leaves 0 in its slot.
        /// </summary>
        public byte[] HexStringToByteArray(string s)
        {
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
            {
                try
                {
                    buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
                }
                catch (Exception)
                {
                }
            }
            return buffer;
        }
        /// <summary>
        /// 读取报文
        /// </summary>
        /// <param name="callback"></param>
        public void ReadReport(HidLibrary.ReadReportCallback callback)
        {
            // A null callback is ignored, but a null device throws to the caller here, because
            // nothing catches it.
            if (callback != null)
            {
                hidDevice.ReadReport(callback);
            }
        }

        public void NewReadReport(HidLibrary.ReadReportCallback callback)
        {
            if (callback != null)
            {
                hidDeviceRead.ReadReport(callback);
            }
        }
        /// <summary>
        /// 关闭USB
        /// </summary>
        public void CloseUSB()
        {
            // Event handlers are removed only if Init hooked them.
            if (_connect.AddEvent)
            {
                _connect.AddEvent = false;
                hidDevice.Inserted -= _hidDeviceMain_Inserted;
                hidDevice.Removed -= _hidDeviceMain_Removed;
                hidDevice.MonitorDeviceEvents = false;
            }
            _connect.GetUsb = false;
            // The loop stops only after it finishes its current pass and 100 ms sleep.
            bl_IsStopThread = true;
            try
            {
                if (hidDevice != null)
                {
                    hidDevice.MonitorDeviceEvents = false;
                    hidDevice.CloseDevice();
                    hidDevice.Dispose();
                    // Setting the field to null makes IsOpen and IsConnected false and makes sends
                    // skip until Init binds a device again; close errors are ignored.
                    hidDevice = null;
                }
            }
            catch (Exception)
            {
            }

        }
        public void CloseFind()
        {
            // Only sets the CloseFind flag on the USBConnect object.
            _connect.CloseFind = true;
        }
        public void SetGetUsbBool(bool b)
        {
            // Lets a caller release Init's wait loop or make it wait again.
            _connect.GetUsb = b;
        }
        private void _hidDeviceMain_Removed() => Removed?.Invoke();
        private void _hidDeviceMain_Inserted() => Inserted?.Invoke();
    }
}
