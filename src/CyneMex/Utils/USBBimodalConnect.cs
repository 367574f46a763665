/*
 * Keeps one process-wide connection to a HID device that shows up as two interfaces. GetUSB
 * creates the shared instance, whose constructor starts a BimodalConnect poll. Init then blocks
 * until that poll has found the interfaces, opens them, and keeps the one whose path contains
 * "col01" for reading and the one with "col02" for writing and reading. Reads start by passing a
 * ReadReportCallback to either interface, writes go out through SendMessage as report 0x02, and
 * plug or unplug notices are forwarded through four events. CloseUSB unhooks those notices;
 * ReBuild starts a fresh poll, after which Init has to run again.
 */
using CyneMexTool.Model;
using HidLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CyneMex.Utils
{
    public class USBBimodalConnect
    {
        /// <summary>
        /// Poll state shared with the background thread: that thread fills hidDevices and sets
        /// GetUsb, which Init waits on and which CloseUSB, ReBuild and SetGetUsbBool reset.
        /// </summary>
        public BimodalConnect _connect;

        private static readonly object _lock = new object();

        private static USBBimodalConnect _helper;

        public static Dictionary<string, HidDevice> Dic_HidDevice = new Dictionary<string, HidDevice>();

        private HidDevice hidDevice;

        private HidDevice hidDeviceRead;

        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last state sent for each output. Only index 0 is used, by SendDataByType through
        /// _hanlderInput, and every entry starts false.
        /// </summary>
        public bool[] lastFlag = new bool[5];

        public Dictionary<int, byte[]> Dic_CMD = new Dictionary<int, byte[]>();

        /// <summary>
        /// Creating an instance starts a poll thread at once, so GetUSB is the way to get one
        /// shared instance with a single poll.
        /// </summary>
        public USBBimodalConnect()
        {
            Dic_HidDevice.Clear();
            _connect = new BimodalConnect
            {
                vid = new int[1] { 13588 },
                pid = new int[1] { 7 }
            };

            _logger.Info($"初始化方向盘USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect();
        }

        /// <summary>
        /// Created lazily under _lock, so concurrent first callers get the same object and the
        /// constructor runs once.
        /// </summary>
        public static USBBimodalConnect GetUSB()
        {
            lock (_lock)
            {
                if (_helper == null)
                {
                    _helper = new USBBimodalConnect();
                }
                return _helper;
            }
        }

        public event HidLibrary.InsertedEventHandler InsertedRead;
        public event HidLibrary.RemovedEventHandler RemovedRead;
        public event HidLibrary.InsertedEventHandler InsertedWrite;
        public event HidLibrary.RemovedEventHandler RemovedWrite;

        public bool GetUsb { get { return _connect.GetUsb; } }

        /// <summary>
        /// These four return false while their field is null, which is the case before Init assigns
        /// it and while Init waits for the poll.
        /// </summary>
        public bool IsOpenWriteRead { get { return hidDevice != null && hidDevice.IsOpen; } }

        public bool IsConnectedWriteRead { get { return hidDevice != null && hidDevice.IsConnected; } }

        public bool IsOpenRead { get { return hidDeviceRead != null && hidDeviceRead.IsOpen; } }

        public bool IsConnectedRead { get { return hidDeviceRead != null && hidDeviceRead.IsConnected; } }

        public List<string> Pathes { get { return _connect.path; } }

        public void CloseUSB()
        {
            // AddEvent is true only after Init has paired both interfaces, so both fields are set
            // when the handlers are removed here.
            if (_connect.AddEvent)
            {
                _connect.AddEvent = false;

                hidDeviceRead.Inserted -= _hidDeviceMain_InsertedRead;
                hidDeviceRead.Removed -= _hidDeviceMain_RemovedRead;
                hidDeviceRead.MonitorDeviceEvents = false;

                hidDevice.Inserted -= _hidDeviceMain_InsertedReadWrite;
                hidDevice.Removed -= _hidDeviceMain_RemovedReadWrite;
                hidDevice.MonitorDeviceEvents = false;
            }
            _connect.GetUsb = false;
        }

        public void ReBuild()
        {
            // GetUsb is cleared before the thread starts so that its loop runs.
            _connect.GetUsb = false;
            _connect.vid = new int[1] { 13588 };
            _connect.pid = new int[1] { 7 };
            _logger.Info($" 重新初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            _connect.UsbConnect();
        }

        public void SetGetUsbBool(bool b)
        {
            // Setting true makes a running poll stop after its current pass; setting false makes
            // Init wait again and lets a later poll thread loop.
            _connect.GetUsb = b;
        }

        /// <summary>
        /// 获取消息读报告
        /// </summary>
        /// <param name="callback"></param>
        public void GetMessageRead(ReadReportCallback callback)
        {
            try
            {
                var inputReportByteLength = hidDeviceRead.Capabilities.InputReportByteLength;

                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{inputReportByteLength}");

                // A zero or negative input report length means the interface gives no input
                // reports, so no callback is registered.
                if (inputReportByteLength <= 0)
                {
                    _logger.Error("This device has no Input Report support!");
                    return;
                }
                //如果USB未打开，则需要进行打开动作，否则进行读操作会抛异常
                while (!IsOpenRead)
                {
                    // Waits with no timeout and returns only once the interface reports open,
                    // which Init's OpenDevice call provides.
                    Thread.Sleep(200);
                }
                // ReadReport starts an asynchronous read and hands one report to the callback;
                // ReadReportRead starts the next one.
                hidDeviceRead.ReadReport(callback);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception e)
            {
                // Exceptions are printed and logged, not passed to the caller.
                Console.WriteLine(e.Message);
                _logger.Error("_connect._hidDeviceMain.ReadReport error");
                _logger.Error(e);
            }
        }

        public void GetMessageWriteAndRead(ReadReportCallback callback)
        {
            try
            {
                var inputReportByteLength = hidDevice.Capabilities.InputReportByteLength;

                _logger.Info($"方向盘__connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{inputReportByteLength}");

                if (inputReportByteLength <= 0)
                {
                    _logger.Error("This device has no Input Report support!");
                    return;
                }
                //如果USB未打开，则需要进行打开动作，否则进行读操作会抛异常
                while (!IsOpenWriteRead)
                {
                    Thread.Sleep(200);
                }
                hidDevice.ReadReport(callback);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                _logger.Error("_connect._hidDeviceMain.ReadReport error");
                _logger.Error(e);
            }
        }

        public void ReadReportWriteRead(ReadReportCallback callback)
        {
            // Starts one more read without the open wait or the length check, and does nothing
            // with a null callback or before Init has set the interface.
            if (callback != null && hidDevice != null)
            {
                hidDevice.ReadReport(callback);
            }
        }

        public void ReadReportRead(ReadReportCallback callback)
        {
            if (callback != null && hidDeviceRead != null)
            {
                hidDeviceRead.ReadReport(callback);
            }
        }

        public void Init()
        {
            _logger.Info($"USBConnect状态:{_connect.GetUsb}");
            // Blocks the calling thread, checking once a second, until the poll sets GetUsb. While
            // it waits it drops the old interfaces and AddEvent, so pairing starts over.
            while (!_connect.GetUsb)
            {
                hidDeviceRead = null;
                hidDevice = null;
                _connect.AddEvent = false;
                Thread.Sleep(1000);
            }

            if (_connect.hidDevices.Count > 1)
            {
                _logger.Info("_connect._hidDeviceMain.OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite)");
                foreach (var hidDevice in _connect.hidDevices)
                {
                    hidDevice.OpenDevice();

                    // Once both roles are filled, AddEvent stays true and later entries are opened
                    // but neither hooked nor assigned.
                    if (hidDevice.IsOpen && !_connect.AddEvent)
                    {
                        try
                        {
                            // The path substring decides the role; a device that matches neither
                            // substring is opened but not assigned.
                            if (hidDevice.DevicePath.Contains("col01"))
                            {
                                hidDevice.Inserted += _hidDeviceMain_InsertedRead;
                                hidDevice.Removed += _hidDeviceMain_RemovedRead;
                                hidDevice.MonitorDeviceEvents = true;
                                hidDeviceRead = hidDevice;
                            }
                            
                            // 0x3514 and 0x0007 are the constructor's 13588 and 7 written in hex,
                            // so any interface found with those ids sets the shared WheelType.
                            if (hidDevice.Attributes.ProductHexId == "0x0007" & hidDevice.Attributes.VendorHexId == "0x3514")
                            {
                                CurrentConnectDevice.WheelType = "H.AO";
                            }

                            if (hidDevice.DevicePath.Contains("col02"))
                            {
                                hidDevice.Inserted += _hidDeviceMain_InsertedReadWrite;
                                hidDevice.Removed += _hidDeviceMain_RemovedReadWrite;
                                hidDevice.MonitorDeviceEvents = true;
                                this.hidDevice = hidDevice;
                            }

                            // Pairing counts as complete only when both roles are filled, whatever
                            // order the devices were enumerated in.
                            if (this.hidDevice != null && hidDeviceRead != null)
                            {
                                _connect.AddEvent = true;
                            }
                        }
                        catch (Exception)
                        {
                            _logger.Info("USB设备识别失败！");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 发送输入数据
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="flag"></param>
        public void SendDataByType(string dataType, bool flag)
        {
            // dataType does not change what is sent: every call goes through slot lastFlag[0] with
            // "led1open" and "led1clos".
            _hanlderInput(flag, ref lastFlag[0], "led1open", "led1clos");
        }

        private void _hanlderInput(bool flag, ref bool cureentFlag, string openStr, string closeStr)
        {
            // Sends only on a change. With the stored state false, the flags true, true, false
            // send "led1open" once and then "led1clos"; a first false sends nothing.
            if (flag != cureentFlag)
            {
                _logger.Debug("当前发送指令：" + openStr + ",当前表示：" + flag.ToString());
                // The state is stored before sending, so if SendMessage skips a closed interface,
                // repeating the same flag does not send again.
                cureentFlag = flag;
                if (flag)
                {
                    SendMessage(openStr);
                }
                else
                {
                    SendMessage(closeStr);
                }
            }
        }

        private static byte[] strToToHexByte(string hexString)
        {
            // Spaces are removed, then each pair of characters is read as one hex byte; "0A 1F"
            // gives {0x0A, 0x1F}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        private static string StrToHex(string Text)
        {
            // Bytes come from the system's default code page, and each is written in hex and
            // upper-cased; "A1" gives bytes 0x41 and 0x31, so the result is "4131".
            Byte[] bytes = Encoding.Default.GetBytes(Text);
            string hex = string.Empty;
            foreach (Byte b in bytes)
            {
                hex += Convert.ToString(b, 16); //将Unicode字符转成16进制数 
            }
            return hex.ToUpper();
        }

        /// <summary>
        /// The text is encoded with Encoding.ASCII, so characters outside ASCII become '?' before
        /// sending.
        /// </summary>
        public void SendMessage(string message, bool isClear = false)
        {
            //普通的字符串数据转换成ASCII的字符
            SendMessage(Encoding.ASCII.GetBytes(message),isClear);
        }
        
        public void SendMessage(byte[] message,bool isClear=false)
        {
            try
            {
                // Nothing is sent, and nothing is reported, while the col02 interface is missing
                // or closed.
                if (hidDevice != null && hidDevice.IsOpen)
                {
                    var senddata = hidDevice.CreateReport();
                    senddata.ReportId = 0x02;
                    senddata.Data = message;
                    //Thread Safety Consideration: If two or more threads send Output reports to the same device, the multithreaded application must synchronize writes to the output report to prevent overlapped writes to an Output report.
                    //To prevent overlapped I/O, an application should either call WriteFile from one thread at a time, or the application should operate with two devices and use a separate read and write thread.  
                    hidDevice.WriteReport(senddata, 1000);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("发送数据出错");
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// These four pass each interface's notices on to the public events; with no subscriber,
        /// ?.Invoke does nothing.
        /// </summary>
        private void _hidDeviceMain_RemovedReadWrite()
        {
            RemovedWrite?.Invoke();
        }

        private void _hidDeviceMain_InsertedReadWrite()
        {
            InsertedWrite?.Invoke();
        }

        private void _hidDeviceMain_RemovedRead()
        {
            RemovedRead?.Invoke();
        }

        private void _hidDeviceMain_InsertedRead()
        {
            InsertedRead?.Invoke();
        }
    }
}
