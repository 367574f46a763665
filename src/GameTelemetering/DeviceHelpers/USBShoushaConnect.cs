/*
 * Keeps one shared handle to a HID device with a fixed vendor and product id, and lets callers
 * read input reports from it and write output reports to it. GetUSB creates the instance lazily
 * under a lock. The constructor and ReBuild pass the ids to a USBShouSha object and call its
 * UsbConnect. Init blocks until that object's GetUsb flag is true, opens its main device and, on
 * the first bind, hooks the Inserted and Removed forwarders and stores the device that every send
 * and read uses. CloseUSB undoes the binding and clears GetUsb, so Init must run again before
 * sends or reads reach the device.
 */
using HidLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace GameTelemetering.DeviceHelpers
{
    public class USBShoushaConnect
    {
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static lock that guards only the lazy creation in GetUSB.
        /// </summary>
        private static readonly object _lock = new object();

        public Dictionary<int, byte[]> Dic_CMD = new Dictionary<int, byte[]>();

        private static USBShoushaConnect _helper;
        private USBShouSha _connect;
        /// <summary>
        /// Assigned only by Init, after the device is open and its events are hooked; while it is
        /// null, reads and sends return without doing anything.
        /// </summary>
        private HidDevice hidDevice;
        public List<string> Pathes => _connect.path;
        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        /// <summary>
        /// Private, so GetUSB is the only way to get an instance.
        /// </summary>
        private USBShoushaConnect()
        {
            _connect = new USBShouSha
            {
                vid = 0x3544,
                pid = 0x002,
            };
            _logger.Info($"初始化USBShoushaConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect("手刹");
        }

        public static USBShoushaConnect GetUSB()
        {
            // Concurrent first calls get the same instance because the null check and the creation
            // happen together under the lock.
            lock (_lock)
            {
                if (_helper == null)
                {
                    _helper = new USBShoushaConnect();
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

        // 初始化
        public void Init()
        {
            // Cleared first so IsOpen and IsConnected report false until the device is opened and
            // bound again below. A device that an earlier Init bound, with its handlers, stays
            // until CloseUSB.
            if (!_connect.AddEvent) hidDevice = null;
            _logger.Info($"USBConnect状态:{_connect.GetUsb}");
            // Blocks the calling thread with no timeout; it ends only when GetUsb becomes true,
            // for example through the connect object or SetGetUsbBool.
            while (_connect.GetUsb == false)
            {
                System.Threading.Thread.Sleep(1000);
            }
            if (_connect._hidDeviceMain != null)
            {
                // Runs on every Init, including when the device is already bound.
                _connect._hidDeviceMain.OpenDevice();
                // The AddEvent guard stops handlers from being added twice across repeated Init
                // calls.
                if (_connect._hidDeviceMain.IsOpen && !_connect.AddEvent)
                {
                    // An exception while binding is ignored; if it comes before the assignment
                    // below, hidDevice stays null and later sends and reads are skipped.
                    try
                    {
                        _connect._hidDeviceMain.Inserted += _hidDeviceMain_Inserted;
                        _connect._hidDeviceMain.Removed += _hidDeviceMain_Removed;
                        _connect._hidDeviceMain.MonitorDeviceEvents = true;
                        hidDevice = _connect._hidDeviceMain;
                        _connect.AddEvent = true;
                    }
                    catch (Exception)
                    { }
                }
            }
        }
        /// <summary>
        /// Forwards the device's events to this class's subscribers; with no subscribers, nothing
        /// happens.
        /// </summary>
        private void _hidDeviceMain_Removed() => Removed?.Invoke();
        private void _hidDeviceMain_Inserted() => Inserted?.Invoke();
        /// <summary>
        /// 重新初始化
        /// </summary>
        public void ReBuild()
        {
            // GetUsb is cleared first, so a later Init waits until the new connect attempt sets it
            // again.
            _connect.GetUsb = false;
            _connect.vid = 0x3544;
            _connect.pid = 0x002;
            _logger.Info($" 重新初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect("踏板");
        }

        //获取报文
        public void GetMessage(HidLibrary.ReadReportCallback callback)
        {
            try
            {
                if (hidDevice == null)
                {
                    return;
                }
                short capabilities = hidDevice.Capabilities.InputReportByteLength;
                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{capabilities}");
                // A declared input report length of zero or less means the device has no input
                // reports, so no read is started.
                if (capabilities <= 0)
                {
                    _logger.Error("This device has no Input Report support!");
                    return;
                }
                // Hands the callback to HidLibrary, which reads one report and delivers it to the
                // callback.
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
        /// <summary>
        /// 读取报文
        /// </summary>
        /// <param name="callback"></param>
        public void ReadReport(HidLibrary.ReadReportCallback callback)
        {
            // Returns without doing anything when either the callback or the device is null.
            if (callback != null && hidDevice != null)
            {
                hidDevice.ReadReport(callback);
            }
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string message, bool isClear = false)
        {
            _logger.Debug($@"向设备发送命令：{message}");
            // ASCII encoding turns any non-ASCII character into '?'.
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
                    // With isClear, an ASCII "clear" report is written first, with 50 ms pauses
                    // before and after it, so one call takes at least 150 ms plus write time.
                    if (isClear)
                    {
                        System.Threading.Thread.Sleep(50);
                        if (hidDevice != null)
                        {
                            HidReport DataRep_clear = hidDevice.CreateReport();
                            // Both reports use report ID 1 and a 1000 ms write timeout.
                            DataRep_clear.ReportId = 0x01;
                            DataRep_clear.Data = Encoding.ASCII.GetBytes("clear");
                            hidDevice.WriteReport(DataRep_clear, 1000);
                            System.Threading.Thread.Sleep(50);
                            _logger.Debug("=========================发送 clear===========================================");
                        }
                    }
                    if (hidDevice != null)
                    {
                        HidReport DataRep = hidDevice.CreateReport();
                        DataRep.ReportId = 0x01;
                        DataRep.Data = message;
                        hidDevice.WriteReport(DataRep, 1000);
                    }
                    System.Threading.Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller cannot tell a failed write
                // from a successful one.
                _logger.Error($@"发送数据出错");
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// 关闭USB
        /// </summary>
        public void CloseUSB()
        {
            // The device is unhooked, closed and disposed only if Init bound it; the reference is
            // kept, and the next Init clears it.
            if (_connect.AddEvent)
            {
                _connect.AddEvent = false;
                hidDevice.Inserted -= _hidDeviceMain_Inserted;
                hidDevice.Removed -= _hidDeviceMain_Removed;
                hidDevice.MonitorDeviceEvents = false;
                hidDevice.CloseDevice();
                hidDevice.Dispose();
            }
            // Makes the next Init wait again for a connection.
            _connect.GetUsb = false;
        }
        public void SetGetUsbBool(bool b)
        {
            _connect.GetUsb = b;
        }
        /// <summary>
        /// Returns null until Init has bound a device.
        /// </summary>
        public HidDevice GetDevice()
        {
            return hidDevice;
        }
    }
}
