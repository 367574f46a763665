/*
 * Drives a USB HID pedal: it opens the found device, turns telemetry flags into motor commands,
 * keeps report-reading loops running for subscribers and forwards hot-plug events. GetUSB hands
 * out one shared instance that owns the device handles and a background watchdog thread. Callers
 * run Init once the search reports a device, send through SendDataByType or SendMessage, and
 * finish with CloseUSB; ReBuild restarts the search and the watchdog. One HID collection selects
 * the old text protocol and several select the new binary PWM protocol. The watchdog stops motors
 * and the broadcast state after more than two seconds without a new command.
 */
using System;
using System.Text;
using System.Threading;
using HidLibrary;
using System.Collections.Generic;
using NLog;
using System.Threading.Tasks;
using CyneMexTool;
using CyneMexTool.Model;
using GameTelemetering.Utils;

namespace GameTelemetering.DeviceHelpers
{

    /// <summary>
    /// The constructor is private and GetUSB creates the instance lazily, so only one exists.
    /// Device handles, channel bookkeeping and the watchdog timers are all per instance, so every
    /// caller shares them.
    /// </summary>
    public class USBConnectHelper
    {
        /// <summary>
        /// Guards the lazy creation in GetUSB, so that two threads racing on the first call build
        /// only one instance.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// The shared instance, which stays null until the first GetUSB call.
        /// </summary>
        private static USBConnectHelper _helper;
        /// <summary>
        /// Device-search helper. Its GetUsb flag, hidDevices list and AddEvent flag drive Init, and
        /// its vid/pid arrays hold the ids it is given.
        /// </summary>
        private USBConnect _connect;
        #region Fields
        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 写指令HID设备
        /// </summary>
        private HidDevice hidDevice;
        /// <summary>
        /// 读文件HID设备
        /// </summary>
        private HidDevice hidDeviceRead;
        /// <summary>
        /// 设备是否为最新版本
        /// </summary>
        public bool IsLatestEquipment = false;

        #endregion
        //设备状态线程控制
        private Thread thread;
        //当前指令发送的时间
        private DateTime CureentTImes = DateTime.Now;
        //EVI当前指令发送的时间
        private DateTime EVACureentTImes = DateTime.Now;
        //当前状态
        private bool bl_CureenrState = false;
        /// <summary>
        /// 传递操作端口设备信息
        /// </summary>
        public Dictionary<int, byte[]> Dic_CMD = new Dictionary<int, byte[]>();
        /// <summary>
        /// 接受到硬件数据
        /// </summary>
        public Action<HidReport> PedalHidReport;
        /// <summary>
        /// 接受到硬件数据 读和写初始化的
        /// </summary>
        public Action<HidReport> PedalHidReportReadWrite;
        /// <summary>
        /// 接收数据线程
        /// </summary>
        public Task threadFist;
        /// <summary>
        /// 发送数据线程
        /// </summary>
        public Task threadTwo;
        /// <summary>
        /// 接收数据线程 线程关闭标志符
        /// </summary>
        public bool bl_Fist;
        /// <summary>
        /// 发送数据线程 线程关闭标志符
        /// </summary>
        public bool bl_Two;

        //线程退出
        private bool bl_IsStopThread = false;


        /// <summary>
        /// 发送上一次TC指令
        /// </summary>
        public bool[] lastFlag = new bool[5] { false, false, false, false, false };

       
        /// <summary>
        /// Last EVA state sent for TC. EVASendMSG broadcasts only when a new flag differs from this
        /// value, and the watchdog's auto-off does not reset it.
        /// </summary>
        public bool lastFlagEVATC = false;

        /// <summary>
        /// The same change detector for ABS broadcasts.
        /// </summary>
        public bool lastFlagEVAABS = false;

        /// <summary>
        /// The same change detector for WheelSlip broadcasts.
        /// </summary>
        public bool lastFlagEVASK = false;

        /// <summary>
        /// The same change detector for lock broadcasts.
        /// </summary>
        public bool lastFlagEVALock = false;

        #region Private Fields

        //bool变化逻辑
        private bool EVACureentState = false;
        //EVA当前数据类型
        private string EVAdataType = "";
        private bool bl_ABS = false;
        //当前发送指令
        private string CureentState = "";
        //已打开的通道
        List<string> ListChanne = new List<string>();
        #endregion

        #region ctor
        /// <summary>
        /// Instances come only from GetUSB. The search and the watchdog start here, so both run
        /// from the first GetUSB call on.
        /// </summary>
        private USBConnectHelper()
        {
            // The three vendor ids are the same, and the product ids are 3, 5 and 9. Init later
            // compares these ids in hex text form, where 13588 is "0x3514" and the product ids are
            // "0x0003", "0x0005" and "0x0009".
            _connect = new USBConnect
            {
                vid = new int[3] { 13588, 13588, 13588 },
                pid = new int[3] { 3, 5, 9 }
            };
            _logger.Info($"初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");
            // Starts the device search. Init polls _connect.GetUsb until it turns true before it
            // opens anything.
            _connect.UsbConnect("踏板");

            //设备状态线程控制
            thread = new Thread(SendMessageTHread);
            // A background thread does not keep the process alive, so the watchdog needs no join
            // at shutdown.
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion

        #region SendMessageTHread
        /// <summary>
        /// Runs on the thread started by the constructor or by ReBuild. It keeps two independent
        /// timeouts: one for motor commands, keyed on CureentState and CureentTImes, and one for
        /// the EVA broadcast, keyed on EVACureentState and EVACureentTImes.
        /// </summary>
        void SendMessageTHread()
        {
            // Watchdog loop that runs until CloseUSB. It wakes once a second, so an
            // auto-stop fires between two and about three seconds after the last state change, not
            // exactly at two.
            while (bl_IsStopThread == false)
            {
                //主动发送停止震动指令
                if (CureentState.Contains("open") == true)
                {
                    // Any exception during the auto-stop is swallowed. The loop keeps running and
                    // tries again on the next pass while CureentState still contains "open".
                    try
                    {
                        // Init sets this protocol flag: false when one HID collection was found
                        // and true when several were.
                        if (SystemParameter.IsNewAgreement == false)
                        {
                            // The check looks only at the last command. After any close command,
                            // CureentState no longer contains "open", so no auto-stop runs until
                            // the next open command, even if other channels are still in
                            // ListChanne.
                            if (DateTime.Now.Subtract(CureentTImes).TotalSeconds > 2)
                            {
                                //说明很长时间 没有往下发送过指令了
                                var stopClos = CureentState.Substring(0, 4);
                                // Every channel still open gets its close command.
                                lock (ListChanne)
                                {
                                    // The channels are the four-character prefixes stored by
                                    // _hanlderInput, so the entry "led1" becomes the command
                                    // "led1clos".
                                    foreach (var channel in ListChanne) SendMessage(channel + "clos");
                                    // Clearing inside the same lock means _hanlderInput cannot add
                                    // or remove a channel halfway through the sweep.
                                    ListChanne.Clear();
                                }
                                // Rebuilds the state from the last command, e.g. "ledzopen" gives
                                // "ledz" and then "ledzclos". Without "open" in the state, the
                                // check above stays off until the next open command.
                                CureentState = stopClos + "clos";
                                // Resets the timer, so the next timeout is measured from this
                                // stop.
                                CureentTImes = DateTime.Now;
                            }
                        }
                        else
                        {
                            //新协议
                            if (DateTime.Now.Subtract(CureentTImes).TotalSeconds > 2)
                            {
                                // The lock covers the whole for loop, so every SendMessage call in
                                // the sweep runs while it is held. _hanlderInput and
                                // _hanlderInputNew wait on the same lock.
                                lock (ListChanne)
                                for (int i = 0; i < ListChanne.Count; i++)
                                {
                                    // _hanlderInputNew stores new-protocol channels as the digit
                                    // strings "1" to "5".
                                    string channel = ListChanne[i];
                                    // Uses the same command shape as the close path of
                                    // _hanlderInputNew: the ASCII text "$ctrPWM" plus the channel
                                    // digit, followed by the value bytes.
                                    string cmdPWM = $"$ctrPWM{channel}";
                                    //获取指令ID
                                    var cmdByte = System.Text.Encoding.ASCII.GetBytes(cmdPWM);
                                    // A value of 0 is the stop value. The log below reports it as
                                    // the stop-vibration command, and StrIntToHexLengh turns it
                                    // into the bytes appended after the text.
                                    byte[] oneBytes = Tools.StrIntToHexLengh(0);
                                    //完整的指令
                                    var sendBytes = USBBytes.addBytes(cmdByte, oneBytes);

                                    SendMessage(sendBytes);
                                    // Removing while iterating forward needs the index to step
                                    // back on the next line. Otherwise the element that slides
                                    // into slot i would be skipped.
                                    ListChanne.Remove(channel);
                                    i--;
                                    // With the state set to "clos", the outer Contains("open")
                                    // check stays off until the next open command.
                                    CureentState = "clos";
                                    CureentTImes = DateTime.Now;
                                  // Only pads named CPP-Pro get the separate ABS-off command here.
                                  // It is sent once for each closed channel, not once per sweep.
                                  if( CurrentConnectDevice.PadeTypeName == "CPP-Pro")
                                        _hanlderInputNewABS(false);
                                    _logger.Debug($"当前发送停止震动指令：0,当前表示：关，当前通道：{channel}");
                                }                        
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                //EVA指令发送停止
                if (EVACureentState == true)
                {
                    //说明很长时间 没有往下发送过指令了
                    if (DateTime.Now.Subtract(EVACureentTImes).TotalSeconds > 2)
                    {
                        // Cleared first, so the off broadcast goes out once per timeout and not
                        // every second.
                        EVACureentState = false;
                        // The off message matches the one EVASendMSG sends for a false flag: the
                        // last changed data type, flag false and CmdData "0".
                        CMDModel tcModel = new CMDModel();
                        tcModel.DataType = EVAdataType;
                        tcModel.flag = false;
                        tcModel.CmdData = "0";

           
                       EventCenter.Broadcast(EventMSGType.SetACCAndTV, tcModel);
                        // Restarts the EVA timer, even though the cleared state keeps this branch
                        // off until EVASendMSG sets it again.
                        EVACureentTImes = DateTime.Now;
                    }
                }
                Thread.Sleep(1000);
            }
        }
        #endregion


        #region USB连接

        /// <summary>
        /// 获取操作方式C#后台USB的发送
        /// </summary>
        /// <returns></returns>
        public static USBConnectHelper GetUSB()
        {
            // Only the null check and the creation are locked. The instance comes back without any
            // device setup, so Init must still be called separately.
            lock (_lock)
            {
                if (_helper == null)
                {
                    _helper = new USBConnectHelper();
                }
            }

            return _helper;
        }
        /// <summary>
        /// The open and connected state refer to the command device (hidDevice), which SendMessage
        /// writes to. Both are false until Init has bound a device.
        /// </summary>
        public bool IsOpen => hidDevice != null && hidDevice.IsOpen;



        /// <summary>
        /// Mirrors the search helper's flag. Init waits on it, and CloseUSB and ReBuild set it to
        /// false.
        /// </summary>
        public bool GetUsb => _connect.GetUsb;

        /// <summary>
        /// Under the old protocol, the single device is both the command device and the report
        /// source.
        /// </summary>
        public bool IsConnected => hidDevice != null && hidDevice.IsConnected;

        /// <summary>
        /// 读HID协议状态
        /// </summary>
        public bool ReadOnlyIsOpen => hidDeviceRead != null && hidDeviceRead.IsOpen;
        /// <summary>
        /// 读HID协议状态
        /// </summary>
        public bool ReadOnlyIsConnected => hidDeviceRead != null && hidDeviceRead.IsConnected;


        /// <summary>
        /// Device paths collected by the search helper.
        /// </summary>
        public List<string> Pathes => _connect.path;
        #endregion

        #region 事件

        /// <summary>
        /// Raised for hot-plug of the command device under both protocols, because the old-protocol
        /// handlers and the col02 handlers both forward to Inserted and Removed.
        /// </summary>
        public event InsertedEventHandler Inserted;

        public event RemovedEventHandler Removed;

        /// <summary>
        /// Raised only for the new-protocol read device, the one whose path contains "col01".
        /// </summary>
        public event InsertedEventHandler InsertedRead;

        public event RemovedEventHandler RemovedRead;


        #endregion


        #region 初始化

        /// <summary>
        /// USB 是否被占用HID
        /// </summary>
        public void Init()
        {
            // Devices that an earlier Init bound, with their handlers and read loops, stay until
            // CloseUSB.
            if (!_connect.AddEvent)
            {
                // With no events registered, nothing is bound yet, so handles left from a closed
                // session are dropped before the new search results are opened.
                hidDevice = null;
                hidDeviceRead = null;
            }
            _logger.Info($"USBConnect状态:{_connect.GetUsb}");
            // Blocks the calling thread, polling once a second, until the search reports a device.
            // With no device found, this call does not return.
            while (_connect.GetUsb == false) { Thread.Sleep(1000); }
            // An empty device list leaves both handles as they were, and Init returns without
            // binding anything.
            if (_connect.hidDevices.Count >= 1)
            {
                foreach (var hidItem in _connect.hidDevices)
                {
                    _logger.Info($"_connect._hidDeviceMain.OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite)");
                    // Every found device is opened before the protocol is chosen, including
                    // devices that the branches below then skip.
                    hidItem.OpenDevice();

                    //只有一条指令是则是为老协议
                    if (_connect.hidDevices.Count == 1)
                    {
                        // The AddEvent check makes a repeated Init skip binding, so events are not
                        // subscribed twice on the same session.
                        if (hidItem.IsOpen && !_connect.AddEvent)
                        {

                            try
                            {
                                // For PadeType, product "0x0003" maps to "CPP" and "0x0005" maps
                                // to "CPPLite". PadeTypeName is set to "CPP" for both, so the
                                // CPP-Pro and CPPLite checks that read PadeTypeName never match
                                // under the old protocol.
                                if (hidItem.Attributes.ProductHexId == "0x0003" && hidItem.Attributes.VendorHexId == "0x3514")
                                {
                                    CurrentConnectDevice.PadeType = "CPP";
                                }
                                if (hidItem.Attributes.ProductHexId == "0x0005" && hidItem.Attributes.VendorHexId == "0x3514")
                                {
                                    CurrentConnectDevice.PadeType = "CPPLite";
                                }
                                CurrentConnectDevice.PadeTypeName = "CPP";
                                IsLatestEquipment = false;
                                SystemParameter.IsNewAgreement = false;
                                _logger.Info($"踏板注册事件");
                                hidItem.MonitorDeviceEvents = true;
                                // Old-protocol hot-plug goes to the plain Inserted/Removed
                                // forwarders.
                                hidItem.Inserted += _hidDeviceMain_Inserted;
                                hidItem.Removed += _hidDeviceMain_Removed;
                                // Cleared so that the chain in Device_InputReportReadWriteReceived
                                // keeps starting the next read.
                                bl_Two = false;
                                Thread.Sleep(500);
                                // The single device both takes commands and delivers reports, so
                                // its reports go to PedalHidReportReadWrite.
                                hidItem.ReadReport(Device_InputReportReadWriteReceived);
                                hidDevice = hidItem;
                                // Marks binding as done. Later Init calls skip both branches until
                                // CloseUSB clears this flag.
                                _connect.AddEvent = true;
                            }
                            catch (Exception ex)
                            {
                                // Rethrows to the caller of Init after the device has been opened
                                // and possibly half bound.
                                throw;
                            }
                        }
                    }
                    //最新协议
                    else if (_connect.hidDevices.Count > 1)
                    {
                        if (hidItem.IsOpen && !_connect.AddEvent)
                        {
                            try
                            {
                                // Several HID collections mean the new protocol: SendMessage then
                                // writes with report id 2, and SendDataByType sends binary PWM
                                // commands.
                                SystemParameter.IsNewAgreement = true;
                                IsLatestEquipment = true;
                                _logger.Info($"踏板注册事件");
                                // The collection whose path contains "col01" becomes the read
                                // device, and its reports go to PedalHidReport.
                                if (hidItem.DevicePath.Contains("col01"))
                                {
                                    bl_Fist = false;
                                    hidItem.MonitorDeviceEvents = true;
                                    hidItem.Inserted += _hidDeviceMain_InsertedRead;
                                    hidItem.Removed += _hidDeviceMain_RemovedRead;
                                    Thread.Sleep(500);
                                    // The first read starts on a pool thread. After that, each
                                    // callback starts the next read itself.
                                    threadFist = Task.Run(() =>
                                    {
                                        hidItem.ReadReport(Device_InputReportReceived);
                                    });
                                    // The read handle is assigned after the first read has
                                    // started, and Device_InputReportReceived checks it for null
                                    // before it starts another.
                                    hidDeviceRead = hidItem;
                                    // Both collection blocks use the same id rules, so they agree
                                    // when both collections report the same ids. The block that
                                    // runs last decides.
                                    if (hidItem.Attributes.ProductHexId == "0x0005" && hidItem.Attributes.VendorHexId == "0x3514")
                                    {
                                        CurrentConnectDevice.PadeType = "CPPLite";
                                        CurrentConnectDevice.PadeTypeName = "CPPLite";
                                    }
                                    if (hidItem.Attributes.ProductHexId == "0x0009" && hidItem.Attributes.VendorHexId == "0x3514")
                                    {
                                        CurrentConnectDevice.PadeType = "CPP-Pro";
                                        CurrentConnectDevice.PadeTypeName = "CPP-Pro";
                                    }

                                }
                                // The collection whose path contains "col02" becomes the command
                                // device that SendMessage writes to, and its reports go to
                                // PedalHidReportReadWrite.
                                if (hidItem.DevicePath.Contains("col02"))
                                {
                                    if (hidItem.Attributes.ProductHexId == "0x0005" && hidItem.Attributes.VendorHexId == "0x3514")
                                    {
                                        CurrentConnectDevice.PadeType = "CPPLite";
                                        CurrentConnectDevice.PadeTypeName = "CPPLite";
                                    }
                                    if (hidItem.Attributes.ProductHexId == "0x0009" && hidItem.Attributes.VendorHexId == "0x3514")
                                    {
                                        CurrentConnectDevice.PadeType = "CPP-Pro";
                                        CurrentConnectDevice.PadeTypeName = "CPP-Pro";
                                    }
                                    // Cleared so that the read-write chain keeps going for this
                                    // device.
                                    bl_Two = false;
                                    hidItem.MonitorDeviceEvents = true;
                                    hidItem.Inserted += _hidDeviceMain_InsertedReadWrite;
                                    hidItem.Removed += _hidDeviceMain_RemovedReadWrite;
                                    Thread.Sleep(500);
                                    threadTwo = Task.Run(() =>
                                    {
                                        hidItem.ReadReport(Device_InputReportReadWriteReceived);
                                    });
                                    hidDevice = hidItem;
                                }
                                // AddEvent is set only once both handles are bound. Until then,
                                // each later Init clears both handles and binds again.
                                if (hidDevice != null && hidDeviceRead != null)
                                    _connect.AddEvent = true;
                            }
                            catch (Exception ex)
                            {
                                throw;
                            }
                        }
                    }

                }


            }
        }
        #endregion
        /// <summary>
        /// Read chain for the command device. Each callback passes the report on, waits 10 ms, then
        /// starts the next read on hidDevice, so the reads form a chain of callbacks, not a loop on
        /// one thread. CloseUSB sets bl_Two to true, and the chain then ends after the current
        /// report.
        /// </summary>
        private void Device_InputReportReadWriteReceived(HidReport report)
        {
            try
            {
                // A subscriber's exception is logged and does not end the read loop.
                try { PedalHidReportReadWrite?.Invoke(report); } catch (Exception ex) { _logger.Error(ex); }
                // The 10 ms pause limits the chain to about 100 reads a second at most.
                Thread.Sleep(10);
                if (!bl_Two)
                {
                    hidDevice.ReadReport(Device_InputReportReadWriteReceived);
                }
            }
            catch (Exception ex)
            {
                // An error here is logged and ends the chain, because nothing starts another read.
                // Reading resumes only through a later call that starts a read.
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// The same chain for the new-protocol read device. It is stopped by bl_Fist and feeds
        /// PedalHidReport.
        /// </summary>
        private void Device_InputReportReceived(HidReport report)
        {
            try
            {
                try { PedalHidReport?.Invoke(report); } catch (Exception ex) { _logger.Error(ex); }
                Thread.Sleep(10);
                if (!bl_Fist)
                {
                    // The null check covers CloseUSB clearing hidDeviceRead while a read is still
                    // pending.
                    if (hidDeviceRead != null)
                    {
                        hidDeviceRead.ReadReport(Device_InputReportReceived);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
        /// <summary>
        /// 获取设备
        /// </summary>
        /// <returns></returns>
        public HidDevice GetDevice()
        {
            // Returns null before Init binds a device and after CloseUSB.
            return hidDevice;
        }

        /// <summary>
        /// 重新构建所占用的HID设备
        /// </summary>
        public void ReBuild()
        {
            // Clearing GetUsb first makes a following Init wait for this new search instead of
            // reusing the old result.
            _connect.GetUsb = false;
            // Uses the same ids as the constructor.
            _connect.vid = new int[3] { 13588, 13588, 13588 };
            _connect.pid = new int[3] { 3, 5, 9 };
            _logger.Info($" 重新初始化USBConnect,vid:{_connect.vid},pid:{_connect.pid}");

            _connect.UsbConnect("踏板");
            // CloseUSB ends the watchdog loop; a loop that has not yet seen that goes on.
            bl_IsStopThread = false;
            // A thread that has ended cannot be restarted, so a new one is created. If the old
            // loop is still alive, it sees the cleared stop flag and keeps running.
            if (!thread.IsAlive)
            {
                thread = new Thread(SendMessageTHread) { IsBackground = true };
                thread.Start();
            }
        }

        /// <summary>
        /// Starts one read on the command device with the caller's callback. Unlike the internal
        /// chain, starting further reads is up to that callback.
        /// </summary>
        public void GetMessage(ReadReportCallback callback)
        {
            try
            {
                // A device whose input report length is 0 or less cannot deliver reports, so no
                // read is started. A null hidDevice throws here, and the catch logs it.
                var length = hidDevice.Capabilities.InputReportByteLength;
                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{length}");
                if (length <= 0)
                {
                    _logger.Error($"This device has no Input Report support!");
                    return;
                }
                hidDevice.ReadReport(callback);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _logger.Error($"_connect._hidDeviceMain.ReadReport error");
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// 读文件状态下
        /// </summary>
        /// <param name="callback"></param>
        public void NewGetMessage(ReadReportCallback callback)
        {
            try
            {
                // Works the same as GetMessage, but on the read device, and passes 24 as the read
                // timeout argument.
                var length = hidDeviceRead.Capabilities.InputReportByteLength;
                _logger.Info($"_connect._hidDeviceMain.Capabilities.InputReportByteLength,长度:{length}");
                if (length <= 0)
                {
                    _logger.Error($"This device has no Input Report support!");
                    return;
                }
                hidDeviceRead.ReadReport(callback, 24);
                _logger.Info("Hid Input Report Callback Started.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                _logger.Error($"_connect._hidDeviceMain.ReadReport error");
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// 往HID发送指令
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isClear"></param>
        public void SendMessage(string message, bool isClear = false)
        {
            // Logs the text before encoding, and the byte overload does the writing.
            _logger.Debug($"向设备发送命令：" + message);
            // Encoding.ASCII turns characters outside ASCII into '?'.
            SendMessage(Encoding.ASCII.GetBytes(message), isClear);
        }
        /// <summary>
        /// 往HID发送指令
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isClear"></param>
        public void SendMessage(byte[] message, bool isClear = false)
        {
            try
            {
                // Returns without sending or reporting anything when no command device is bound or
                // it is closed.
                if (hidDevice != null)
                {
                    if (hidDevice.IsOpen)
                    {
                        // With isClear, a "clear" report with report id 1 goes out before the
                        // message, with a 50 ms pause before and after it.
                        if (isClear)
                        {
                            Thread.Sleep(50);
                            if (hidDevice != null)
                            {
                                var hidReport = hidDevice.CreateReport();
                                hidReport.ReportId = 1;
                                // Both branches write the same "clear" report, so the protocol
                                // makes no difference to it.
                                if (IsLatestEquipment)
                                {
                                    hidReport.Data = System.Text.Encoding.ASCII.GetBytes("clear");
                                    hidDevice.WriteReport(hidReport, 1000);
                                    Thread.Sleep(50);
                                }
                                else
                                {
                                    hidReport.Data = System.Text.Encoding.ASCII.GetBytes("clear");
                                    hidDevice.WriteReport(hidReport, 1000);
                                    Thread.Sleep(50);
                                }
                                _logger.Debug($"=========================发送 clear===========================================");

                            }

                        }
                        // The new protocol writes with report id 2 and waits 10 ms, and the old
                        // one uses report id 1 and waits 50 ms. The pause blocks the caller, so a
                        // SendDataByType call that switches five channels under the old protocol
                        // takes at least 5 × 50 = 250 ms.
                        if (IsLatestEquipment)
                        {
                            if (hidDevice != null)
                            {
                                var st = System.Text.Encoding.ASCII.GetString(message);
                                var hidReport = hidDevice.CreateReport();
                                hidReport.ReportId = 2;
                                hidReport.Data = message;
                                // The second argument is a 1000 ms write timeout.
                                hidDevice.WriteReport(hidReport, 1000);
                                _logger.Debug($"指令写入完成：" + st);

                            }
                            Thread.Sleep(10);
                        }
                        else
                        {
                            if (hidDevice != null)
                            {
                                var hidReport = hidDevice.CreateReport();
                                hidReport.ReportId = 1;
                                hidReport.Data = message;
                                hidDevice.WriteReport(hidReport, 1000);
                            }
                            Thread.Sleep(50);

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Write errors are logged and not passed on to the caller.
                _logger.Error("发送数据出错");
                _logger.Error(ex);

            }
        }

        /// <summary>
        /// 发送循环读取
        /// </summary>
        /// <param name="callback"></param>
        public void ReadReport(ReadReportCallback callback)
        {
            // Makes a single read on the command device. A null callback or an unbound device
            // makes this call do nothing.
            if (callback != null)
            {
                if (hidDevice != null)
                {
                    hidDevice.ReadReport(callback);
                }
            }
        }
        /// <summary>
        /// 新版本采用这个方法，多个设备
        /// </summary>
        /// <param name="callbacks"></param>
        public void NewReadReport(ReadReportCallback callbacks)
        {
            // Makes a single read on the read device with 24 as the timeout argument, and does
            // nothing when the callback or the device is missing.
            if (callbacks != null)
            {
                if (hidDeviceRead != null)
                {
                    hidDeviceRead.ReadReport(callbacks, 24);
                }
            }
        }


        /// <summary>
        /// 关闭USB设备连接
        /// </summary>
        public void CloseUSB()
        {
            // The stop flags are set first, so the read chains do not start new reads on handles
            // that are about to be closed.
            bl_Fist = true;
            bl_Two = true;
            if (threadFist != null)
            {
                threadFist.Dispose();
            }
            if (threadTwo != null)
            {
                threadTwo.Dispose();
            }
            // Clearing AddEvent lets the next Init bind devices and subscribe events again.
            _connect.AddEvent = false;
            if (hidDevice != null)
            {
                // The handlers removed depend on the protocol and match what Init subscribed: the
                // col02 and col01 handlers for the new protocol, and the plain pair for the old
                // one.
                if (IsLatestEquipment)
                {
                    hidDevice.Inserted -= _hidDeviceMain_InsertedReadWrite;
                    hidDevice.Removed -= _hidDeviceMain_RemovedReadWrite;
                    // Failures while releasing the read device are ignored, so the command device
                    // below is still closed.
                    try
                    {
                        hidDeviceRead.Inserted -= _hidDeviceMain_InsertedRead;
                        hidDeviceRead.Removed -= _hidDeviceMain_RemovedRead;
                        hidDeviceRead.MonitorDeviceEvents = false;
                        hidDeviceRead.CloseDevice();
                        hidDeviceRead.Dispose();
                    }
                    catch
                    {
                    }

                }
                else
                {

                    hidDevice.Inserted -= _hidDeviceMain_Inserted;
                    hidDevice.Removed -= _hidDeviceMain_Removed;

                }
                hidDevice.MonitorDeviceEvents = false;
                hidDevice.CloseDevice();
                hidDevice.Dispose();

            }

            // Both handles are cleared even when hidDevice was null, so IsOpen and the ReadOnly
            // properties report false afterwards.
            hidDevice = null;
            hidDeviceRead = null;
            _connect.GetUsb = false;
            // Ends the watchdog loop after its current pass. ReBuild clears this flag and starts a
            // new thread if needed.
            bl_IsStopThread = true;
        }
        /// <summary>
        /// 关闭查找设备线程
        /// </summary>
        public void CloseFind() {
            // Only sets the flag on the search helper. No handle here is closed.
            _connect.CloseFind = true;
        }
        /// <summary>
        /// 设备查找或者是关闭状态设置
        /// </summary>
        /// <param name="b"></param>
        public void SetGetUsbBool(bool b) {
            // Setting it to true lets a waiting Init go on with whatever devices the helper holds.
            // Setting it to false makes the next Init wait.
            _connect.GetUsb = b;
        }

        /// <summary>
        /// EVA发送指令
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="flag"></param>
        public void SendDataByType(string dataType, bool flag)
        {
            // Each call does two things in order: the switch updates the EVA broadcast state for
            // the type, then the block below drives the motor channels. An unknown data type does
            // neither.
            switch (dataType)
            {
                case "TC":
                    EVASendMSG(flag, dataType, ref lastFlagEVATC);
                    break;
                case "ABS":
                    EVASendMSG(flag, dataType, ref lastFlagEVAABS);
                    break;
                case "WheelSlip":
                    EVASendMSG(flag, dataType, ref lastFlagEVASK);
                    break;
                case "lock":
                    EVASendMSG(flag, dataType, ref lastFlagEVALock);
                    break;
            }
            #region 原始老协议：发送指令
            // Each data type checks its own per-channel routing flag: IsTc for TC, IsAbs for ABS,
            // IsDh for WheelSlip and IsBs for lock.
            if (dataType == "TC")
            {
                if (!SystemParameter.IsNewAgreement)
                {
                    // lastFlag is indexed by channel only, so all four data types share one on/off
                    // flag per channel. For example, if channel 1 is routed to TC and ABS, a TC
                    // true opens it and a later ABS false closes it.
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsTc)
                    {
                        // Old-protocol commands are text whose first four characters name the
                        // channel: led1, ledz, ledy, ledx and led5 for channels 1 to 5.
                        _hanlderInput(flag, ref lastFlag[0], "led1open", "led1clos", dataType);

                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsTc)
                    {
                        _hanlderInput(flag, ref lastFlag[1], "ledzopen", "ledzclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsTc)
                    {
                        _hanlderInput(flag, ref lastFlag[2], "ledyopen", "ledyclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel4.IsTc)
                    {
                        _hanlderInput(flag, ref lastFlag[3], "ledxopen", "ledxclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel5.IsTc)
                    {
                        _hanlderInput(flag, ref lastFlag[4], "led5open", "led5clos", dataType);
                    }
                }
                else
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsTc)
                    {
                        // The int cast applies to the PWM value before the multiplication, so a
                        // value of 3 sends 300. The close value is always 0.
                        _hanlderInputNew(flag, ref lastFlag[0], (int)SystemParameter.PWMValue * 100, 0, "1", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsTc)
                    {
                        _hanlderInputNew(flag, ref lastFlag[1], (int)SystemParameter.PWMValue2 * 100, 0, "2", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsTc)
                    {
                        _hanlderInputNew(flag, ref lastFlag[2], (int)SystemParameter.PWMValue3 * 100, 0, "3", dataType);
                    }
                    // Channels 4 and 5 are never driven for a pad named CPPLite, even when they
                    // are routed.
                    if (CurrentConnectDevice.PadeTypeName != "CPPLite")
                    {
                        if (CyneMex.Models.ChannelData.AllChannel.channel4.IsTc)
                        {
                            _hanlderInputNew(flag, ref lastFlag[3], (int)SystemParameter.PWMValue4 * 100, 0, "4", dataType);
                        }
                        if (CyneMex.Models.ChannelData.AllChannel.channel5.IsTc)
                        {
                            _hanlderInputNew(flag, ref lastFlag[4], (int)SystemParameter.PWMValue5 * 100, 0, "5", dataType);
                        }
                    }
                }
            }
            else if (dataType == "ABS")
            {
                if (!SystemParameter.IsNewAgreement)
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsAbs)
                    {
                        // Uses the same channel strings as TC, gated by IsAbs.
                        _hanlderInput(flag, ref lastFlag[0], "led1open", "led1clos", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsAbs)
                    {
                        _hanlderInput(flag, ref lastFlag[1], "ledzopen", "ledzclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsAbs)
                    {
                        _hanlderInput(flag, ref lastFlag[2], "ledyopen", "ledyclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel4.IsAbs)
                    {
                        _hanlderInput(flag, ref lastFlag[3], "ledxopen", "ledxclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel5.IsAbs)
                    {
                        _hanlderInput(flag, ref lastFlag[4], "led5open", "led5clos", dataType);
                    }
                }
                else
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsAbs)
                    {
                        // Under the new protocol, an ABS change also makes _hanlderInputNew send
                        // the ABS on/off command after each channel change.
                        _hanlderInputNew(flag, ref lastFlag[0], (int)SystemParameter.PWMValue * 100, 0, "1", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsAbs)
                    {
                        _hanlderInputNew(flag, ref lastFlag[1], (int)SystemParameter.PWMValue2 * 100, 0, "2", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsAbs)
                    {
                        _hanlderInputNew(flag, ref lastFlag[2], (int)SystemParameter.PWMValue3 * 100, 0, "3", dataType);
                    }
                    if (CurrentConnectDevice.PadeTypeName != "CPPLite")
                    {
                        if (CyneMex.Models.ChannelData.AllChannel.channel4.IsAbs)
                        {
                            _hanlderInputNew(flag, ref lastFlag[3], (int)SystemParameter.PWMValue4 * 100, 0, "4", dataType);
                        }
                        if (CyneMex.Models.ChannelData.AllChannel.channel5.IsAbs)
                        {
                            _hanlderInputNew(flag, ref lastFlag[4], (int)SystemParameter.PWMValue5 * 100, 0, "5", dataType);
                        }
                    }
                }
            }
            else if (dataType == "WheelSlip")
            {
                if (!SystemParameter.IsNewAgreement)
                {

                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsDh)
                    {
                        // WheelSlip uses the same channel mapping, gated by IsDh. Its broadcast
                        // flag is lastFlagEVASK.
                        _hanlderInput(flag, ref lastFlag[0], "led1open", "led1clos", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsDh)
                    {
                        _hanlderInput(flag, ref lastFlag[1], "ledzopen", "ledzclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsDh)
                    {
                        _hanlderInput(flag, ref lastFlag[2], "ledyopen", "ledyclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel4.IsDh)
                    {
                        _hanlderInput(flag, ref lastFlag[3], "ledxopen", "ledxclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel5.IsDh)
                    {
                        _hanlderInput(flag, ref lastFlag[4], "led5open", "led5clos", dataType);
                    }
                }
                else
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsDh)
                    {
                        _hanlderInputNew(flag, ref lastFlag[0], (int)SystemParameter.PWMValue * 100, 0, "1", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsDh)
                    {
                        _hanlderInputNew(flag, ref lastFlag[1], (int)SystemParameter.PWMValue2 * 100, 0, "2", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsDh)
                    {
                        _hanlderInputNew(flag, ref lastFlag[2], (int)SystemParameter.PWMValue3 * 100, 0, "3", dataType);
                    }
                    if (CurrentConnectDevice.PadeTypeName != "CPPLite")
                    {
                        if (CyneMex.Models.ChannelData.AllChannel.channel4.IsDh)
                        {
                            _hanlderInputNew(flag, ref lastFlag[3], (int)SystemParameter.PWMValue4 * 100, 0, "4", dataType);
                        }
                        if (CyneMex.Models.ChannelData.AllChannel.channel5.IsDh)
                        {
                            _hanlderInputNew(flag, ref lastFlag[4], (int)SystemParameter.PWMValue5 * 100, 0, "5", dataType);
                        }
                    }
                }

            }
            else if (dataType == "lock")
            {
                if (!SystemParameter.IsNewAgreement)
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsBs)
                    {
                        // Lock uses the same channel mapping, gated by IsBs. Its broadcast flag is
                        // lastFlagEVALock.
                        _hanlderInput(flag, ref lastFlag[0], "led1open", "led1clos", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsBs)
                    {
                        _hanlderInput(flag, ref lastFlag[1], "ledzopen", "ledzclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsBs)
                    {
                        _hanlderInput(flag, ref lastFlag[2], "ledyopen", "ledyclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel4.IsBs)
                    {
                        _hanlderInput(flag, ref lastFlag[3], "ledxopen", "ledxclos", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel5.IsBs)
                    {
                        _hanlderInput(flag, ref lastFlag[4], "led5open", "led5clos", dataType);
                    }
                }
                else
                {
                    if (CyneMex.Models.ChannelData.AllChannel.channel1.IsBs)
                    {
                        _hanlderInputNew(flag, ref lastFlag[0], (int)SystemParameter.PWMValue * 100, 0, "1", dataType);
                    };
                    if (CyneMex.Models.ChannelData.AllChannel.channel2.IsBs)
                    {
                        _hanlderInputNew(flag, ref lastFlag[1], (int)SystemParameter.PWMValue2 * 100, 0, "2", dataType);
                    }
                    if (CyneMex.Models.ChannelData.AllChannel.channel3.IsBs)
                    {
                        _hanlderInputNew(flag, ref lastFlag[2], (int)SystemParameter.PWMValue3 * 100, 0, "3", dataType);
                    }
                    if (CurrentConnectDevice.PadeTypeName != "CPPLite")
                    {
                        if (CyneMex.Models.ChannelData.AllChannel.channel4.IsBs)
                        {
                            _hanlderInputNew(flag, ref lastFlag[3], (int)SystemParameter.PWMValue4 * 100, 0, "4", dataType);
                        }
                        if (CyneMex.Models.ChannelData.AllChannel.channel5.IsBs)
                        {
                            _hanlderInputNew(flag, ref lastFlag[4], (int)SystemParameter.PWMValue5 * 100, 0, "5", dataType);
                        }
                    }
                }
            }
            #endregion








        }
        /// <summary>
        /// Broadcasts an EVA state once per change. The ref flag holds the last state for the type,
        /// so repeated calls with the same flag send nothing. Both branches record the type as
        /// EVAdataType for the watchdog and restart its two-second timer.
        /// </summary>
        private void EVASendMSG(bool flag, string dataType, ref bool bllastFlagEVA)
        {
            if (bllastFlagEVA != flag)
            {
                if (flag)
                {
                    EVAdataType = dataType;
                    EVACureentState = flag;
                    bllastFlagEVA = flag;

                    CMDModel tcModel = new CMDModel();
                    tcModel.DataType = dataType;
                    tcModel.flag = flag;
                    // CmdData "1" means on. The off branch sends "0", and so does the watchdog
                    // timeout.
                    tcModel.CmdData = "1";
                    EVACureentTImes = DateTime.Now;
                    EventCenter.Broadcast(EventMSGType.SetACCAndTV, tcModel);

                }
                else
                {
                    EVACureentTImes = DateTime.Now;
                    EVAdataType = dataType;
                    // Clearing EVACureentState on an explicit off keeps the watchdog from sending
                    // a second off.
                    EVACureentState = flag;
                    bllastFlagEVA = flag;
                    CMDModel tcModel = new CMDModel();
                    tcModel.DataType = dataType;
                    tcModel.flag = flag;
                    tcModel.CmdData = "0";
                    EventCenter.Broadcast(EventMSGType.SetACCAndTV, tcModel);
                }
            }
        }
        /// <summary>
        /// 电机指令 老协议
        /// </summary>
        /// <param name="flag"></param>
        private void _hanlderInput(bool flag, ref bool cureentFlag, string openStr, string closeStr, string dataType)
        {
            // Sends only when this channel's flag changes, so repeated telemetry with the same
            // value is not resent. The open and close strings share their first four characters,
            // which are the key kept in ListChanne for the watchdog.
            if (flag != cureentFlag)
            {
                _logger.Debug($"当前发送指令：" + openStr + ",当前表示：" + flag);
                if (flag)
                {
                    // Restarting the timer on every change keeps the watchdog quiet while commands
                    // keep arriving.
                    CureentTImes = DateTime.Now;
                    CureentState = openStr;
                    cureentFlag = flag;
                    // Add and Remove are locked because the watchdog sweeps ListChanne on its own
                    // thread. Remove drops only the first matching entry.
                    lock (ListChanne) ListChanne.Add(openStr.Substring(0, 4));
                    SendMessage(openStr);

                }
                else
                {
                    CureentTImes = DateTime.Now;
                    CureentState = closeStr;
                    cureentFlag = flag;
                    lock (ListChanne) ListChanne.Remove(closeStr.Substring(0, 4));
                    SendMessage(closeStr);
                }
            }

        }


        /// <summary>
        /// 电机指令 新协议
        /// </summary>
        /// <param name="flag"></param>
        private void _hanlderInputNew(bool flag, ref bool cureentFlag, int openStr, int closeStr, string channelNumber, string absType)
        {
            // The new-protocol command is the ASCII text "$ctrPWM" plus the channel digit, joined
            // by USBBytes.addBytes with the value bytes from StrIntToHexLengh. For example,
            // channel "2" with value 300 gives "$ctrPWM2" followed by the bytes for 300.
            if (flag != cureentFlag)
            {
                if (flag)
                {
                    CureentTImes = DateTime.Now;
                    // Only "open" or "clos" is stored here, because the new watchdog path rebuilds
                    // its commands from ListChanne.
                    CureentState = "open";
                    cureentFlag = flag;
                    string cmdPWM = $"$ctrPWM{channelNumber}";
                    var one = System.Text.Encoding.ASCII.GetBytes(cmdPWM);
                    byte[] oneBytes = Tools.StrIntToHexLengh(openStr);
                    var fourBytes = USBBytes.addBytes(one, oneBytes);

                    // The channel goes into ListChanne before the send, so the watchdog can stop
                    // it.
                    lock (ListChanne) ListChanne.Add(channelNumber);
                    SendMessage(fourBytes);
                    // For ABS, the separate ABS-on command follows the PWM command, so SendMessage
                    // pauses twice.
                    if (absType == "ABS")
                        _hanlderInputNewABS(true);
                    _logger.Debug($"当前发送震动指令：" + openStr + ",当前表示：" + flag + "，当前通道：" + channelNumber);
                }
                else
                {
                    CureentTImes = DateTime.Now;
                    CureentState = "clos";
                    cureentFlag = flag;
                    string cmdPWM = $"$ctrPWM{channelNumber}";
                    //获取指令ID
                    var one = System.Text.Encoding.ASCII.GetBytes(cmdPWM);
                    byte[] oneBytes = Tools.StrIntToHexLengh(closeStr);
                    //完整的指令
                    var sendBytes = USBBytes.addBytes(one, oneBytes);
                    // The lock covers only the if statement that follows, so Contains and Remove
                    // happen under it together.
                    lock (ListChanne)
                    if (ListChanne.Contains(channelNumber))
                    {
                        ListChanne.Remove(channelNumber);
                    }
                    SendMessage(sendBytes);
                    // Sends the matching ABS-off command after the channel stop.
                    if (absType == "ABS")
                        _hanlderInputNewABS(false);
                    _logger.Debug($"当前发送停止震动指令：" + openStr + ",当前表示：" + flag + "，当前通道：" + channelNumber);

                }
            }

        }


        /// <summary>
        /// ABS 电机 震动 指令 新发送协议 发震动指令
        /// </summary>
        /// <param name="flag"></param>
        private void _hanlderInputNewABS(bool flag)
        {
            // Sends "$abson" or "$absoff" as plain ASCII with no value bytes. Callers are
            // _hanlderInputNew for ABS and the watchdog for CPP-Pro.
            _logger.Debug("发生ABS电机：" + flag);
            if (flag)
            {

                string cmdPWM = $"$abson";
                //获取指令ID
                var one = System.Text.Encoding.ASCII.GetBytes(cmdPWM);
                SendMessage(one);
            }
            else
            {
                string cmdPWM = $"$absoff";
                //获取指令ID
                var one = System.Text.Encoding.ASCII.GetBytes(cmdPWM);
                SendMessage(one);
            }

        }



        #region Hid Device 热插拔
        /// <summary>
        /// Forwards old-protocol hot-plug of the command device to subscribers.
        /// </summary>
        private void _hidDeviceMain_Removed()
        {
            Removed?.Invoke();
        }
        private void _hidDeviceMain_Inserted()
        {
            Inserted?.Invoke();
        }
        /// <summary>
        /// Read-device hot-plug forwards to the Read events.
        /// </summary>
        private void _hidDeviceMain_InsertedRead()
        {
            InsertedRead?.Invoke();
        }
        private void _hidDeviceMain_RemovedRead()
        {
            RemovedRead?.Invoke();
        }
        /// <summary>
        /// The col02 command device raises the same Removed and Inserted as the old protocol, so
        /// subscribers see one event pair for the command device under either protocol.
        /// </summary>
        private void _hidDeviceMain_RemovedReadWrite()
        {
            Removed?.Invoke();
        }
        private void _hidDeviceMain_InsertedReadWrite()
        {
            Inserted?.Invoke();
        }
        #endregion
    }

}
