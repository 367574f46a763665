/*
 * Receives F1 2023 UDP telemetry on a background thread and decodes each datagram by packet id
 * into LatestData. After every datagram it rebuilds a display model for the player's car and
 * passes it to MSGActionDel.SetRegionMSG. OpenUdp must run first: it opens the socket and starts
 * the threads. ParseData then loops through receive, header decode, FetchData and DataParser.
 * CloseUdp clears _canRun, waits about a second for that loop, then disposes the socket and aborts
 * the threads. LatestData, pluginDateModel and receiveBytes are written from the receive thread,
 * while the event list and the per-car arrays are locked when written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;


using GameReaderCommon;

using NLog;

using GameTelemetering.Config;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.GameLogic.F1;
using GameTelemetering.GameLogic.F1.F12023;
using GameTelemetering.GameLogic.F1.F12023.Packets;
using GameTelemetering.Utils.ComputeOpponents;

using CyneMexTool;
using System.Globalization;

namespace GameTelemetering.GameLogic.F12023
{
    class F12023Packet : F1XXXTelemetryReaderBase<F12023TelemetryContainer, PacketHeader>
    {
        Thread thread_dr;
        Thread thread_drData;

        #region 报文相关变量
        private USBConnectHelper _helper = null;

        public byte TC;
        public byte ABS;
        public ushort speed;

        //报文信息
        public float[] wheelSlip = new float[4];
        public float[] wheelspeed = new float[4];
        protected bool isABSDaYu0 = false;
        protected bool isTCDaYu0 = false;
        protected bool isWheelSlip = false;
        protected bool isWheelLock = false;
        private IPEndPoint RemoteIpEndPoint;
        /// <summary>
        /// Holds the player's last lap time; DataParser overwrites it each time lap data is
        /// present.
        /// </summary>
        private TimeSpan basetimelap;
        #endregion
        
        #region 日志及类初始化
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// True while the ParseData loop is active; CloseUdp polls it to know when the loop has
        /// ended.
        /// </summary>
        private bool _running = false;
        /// <summary>
        /// Set by OpenUdp and cleared by CloseUdp; the receive loop stops once this is false.
        /// </summary>
        private bool _canRun = false;
        private UdpClient receivingUdpClient;
        private UDPChecker checker = new UDPChecker();
        /// <summary>
        /// A single model object is refilled and republished on every datagram. A field whose
        /// packet has not arrived keeps its previous value, or its default.
        /// </summary>
        private PluginDateModel pluginDateModel = new PluginDateModel();
        protected bool disposedValue = false;
        private bool IsRunComputeOpponents = false;
        float slipRaito = 1f;
        
        public F12023Packet(USBConnectHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Does nothing if a client already exists, the object is disposed, or the checker reports
        /// the port busy. ReuseAddress with ExclusiveAddressUse false lets other sockets share the
        /// port. On any failure the half-built client is disposed and set to null, and ParseData
        /// then just sleeps and retries.
        /// </summary>
        protected void InitUdp(int port)
        {
            try
            {
                if (receivingUdpClient != null || disposedValue || checker.IsBusy(port))
                    return;

                receivingUdpClient = new UdpClient();
                receivingUdpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                receivingUdpClient.ExclusiveAddressUse = false;
                receivingUdpClient.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch
            {
                receivingUdpClient?.Dispose();
                receivingUdpClient = null;
            }
        }

        /// <summary>
        /// _canRun is set before the threads start, because ParseData checks it on entry and would
        /// exit at once otherwise. Both branches bind to the same port number in the end.
        /// </summary>
        public void OpenUdp()
        {
            _canRun = true;
            if (PublicStaticModel.PublicPortNumberF12022 != 20777)
            {
                receivingUdpClient = new UdpClient(PublicStaticModel.PublicPortNumberF12022);
            }
            else
            {
                receivingUdpClient = new UdpClient(20777);
            }
            // Any address with port 0 accepts datagrams from any sender; Receive overwrites this
            // endpoint with the actual sender each time.
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // Background threads do not keep the process alive on exit.
            thread_dr = new Thread(ParseData);
            thread_dr.IsBackground = true;
            thread_dr.Start();
            thread_drData = new Thread(OnComputeOpponents);
            thread_drData.IsBackground = true;
            thread_drData.Start();
        }

        //添加超车计算线程
        private void OnComputeOpponents()
        {
            List<double> listDis = new List<double>();
            GameManagerBase gameManager = new GameManagerBase();
        }
        
        /// <summary>
        /// OpenUdp must have been called first, since the socket and thread_dr are used here
        /// without a null check. The wait polls every 100 ms: time runs from 0 to 11 over 11
        /// sleeps, about 1.1 s, then _running is forced false. Disposing the socket makes a blocked
        /// Receive throw; ParseData catches that, resets LatestData, sees _canRun false and leaves
        /// the loop.
        /// </summary>
        public void CloseUdp()
        {
            _canRun = false;
            var time = 0;
            while (_running)
            {//等待UDP线程关闭
                if (time > 10)
                {
                    _running = false;
                }
                else
                {
                    time++;
                    Thread.Sleep(100);
                }
            }
            IsRunComputeOpponents = true;
            receivingUdpClient.Dispose();
            thread_dr.Abort();
            if (thread_drData != null)
            {
                thread_drData.Abort();
            }
        }

        /// <summary>
        /// Set to true at the first datagram with an unexpected format, and never cleared in this
        /// class.
        /// </summary>
        private bool wrongFormat = false;
        /// <summary>
        /// The loop keeps running while both flags are true. It exits on a thread abort, or when
        /// CloseUdp clears _canRun.
        /// </summary>
        public void ParseData()
        {
            _running = true;
            while (_running && _canRun)
            {
                if (receivingUdpClient != null)
                {
                    try
                    {
                        receivingUdpClient.Client.ReceiveTimeout = 0;//0表示无限等待
                        // With no timeout the call blocks until a datagram arrives or the socket
                        // is closed.
                        receiveBytes = receivingUdpClient.Receive(ref RemoteIpEndPoint);
                        // The header is decoded from the start of every datagram first, so
                        // FetchData can choose the packet layout from its id and format.
                        var header = PacketUtilities.ConvertToPacket<PacketHeader>(receiveBytes);
                        // FetchData returns false for a wrong format, a session start or a button
                        // event, and then the receive time is not refreshed.
                        if (FetchData(receiveBytes, header))
                        {
                            LastDataReceived = DateTime.Now;
                        }
                        // Runs after every datagram, whether or not anything was stored, so the
                        // display model is republished at the packet rate.
                        DataParser();
                    }
                    catch (ThreadAbortException)
                    {//因为线程处于收取数据状态，要强制关闭线程，需要捕获该异常
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure discards all cached packets. That includes a malformed
                        // datagram, an out-of-range car index, or the socket being disposed.
                        ResetLatestData();
                    }
                }
                else
                {
                    // No socket yet: wait a second and check again rather than spinning.
                    Thread.Sleep(1000);
                }
            }
            // Lets CloseUdp's wait end as soon as the loop exits.
            _running = false;
        }
        /// <summary>
        /// Holds the latest datagram; FetchData's parameter of the same name hides it inside that
        /// method.
        /// </summary>
        private byte[] receiveBytes;

        protected bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            PacketType packetType = (PacketType)header.m_packetId;

            // A datagram from another game year is ignored before anything is stored. For example,
            // format 2022 against 2023 returns false and leaves LatestData untouched.
            if (!CheckFormat(header.m_packetFormat, 2023)) { return false; }

            switch (packetType)
            {
                case PacketType.Motion:
                    // Each packet type replaces the previously stored packet of that type whole
                    // and stamps its arrival time. Ids that match no case fall through and still
                    // return true.
                    LatestData.PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(receiveBytes);
                    LatestData.PacketMotionDataReceived = DateTime.Now;
                    break;
                case PacketType.Session:
                    LatestData.PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(receiveBytes);
                    LatestData.PacketSessionDataReceived = DateTime.Now;
                    break;
                case PacketType.LapData:
                    LatestData.PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(receiveBytes);
                    LatestData.PacketLapDataReceived = DateTime.Now;
                    break;
                case PacketType.Event:
                    LatestData.PacketEventData = PacketUtilities.ConvertToPacket<PacketEventData>(receiveBytes);
                    LatestData.PacketEventDataReceived = DateTime.Now;
                    var eventCode = GetCode(LatestData.PacketEventData.Value);

                    // A session-start event wipes every cached packet. It returns false, so the
                    // event is not added to EventHistory.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {//比赛开始
                        ResetLatestData();
                        return false;
                    }

                    EventData<PacketHeader> eventData = null;

                    // Dispatch first on the second character, then on the full code. For example,
                    // "PENA" has 'E' at index 1 and lands in the penalty case. Codes that are
                    // null, or not four characters long, skip typed decoding and get a plain
                    // record below.
                    if (eventCode != null && eventCode.Length == 4)
                    {
                        switch (eventCode[1])
                        {
                            case 'C':
                                switch (eventCode)
                                {
                                    case "RCWN":
                                        eventData = ConvertEventData<EventRaceWinner>(receiveBytes);
                                        break;
                                }
                                break;
                            case 'D':
                                switch (eventCode)
                                {
                                    case "RDFL":
                                        // The red flag state stays set until a start-lights event
                                        // clears it.
                                        LatestData.RedFlagShown = true;
                                        break;
                                }
                                break;
                            case 'E':
                                switch (eventCode)
                                {
                                    case "PENA":
                                        eventData = ConvertEventData<EventPenalty>(receiveBytes);
                                        break;
                                }
                                break;
                            case 'M':
                                switch (eventCode)
                                {
                                    case "TMPT":
                                        eventData = ConvertEventData<EventTeamMateInPits>(receiveBytes);
                                        break;
                                }
                                break;
                            case 'P':
                                switch (eventCode)
                                {
                                    case "SPTP":
                                        eventData = ConvertEventData<EventSpeedTrap>(receiveBytes);
                                        break;
                                }
                                break;
                            case 'R':
                                switch (eventCode)
                                {
                                    case "DRSE":
                                        LatestData.RaceControlDRSEnabled = true;
                                        break;
                                    case "DRSD":
                                        LatestData.RaceControlDRSEnabled = false;
                                        break;
                                }
                                break;
                            case 'N':
                            case 'O':
                            case 'Q':
                            case 'S':
                                break;
                            case 'T':
                                switch (eventCode)
                                {
                                    case "FTLP":
                                        eventData = ConvertEventData<EventFastestLap>(receiveBytes);
                                        break;
                                    case "RTMT":
                                        eventData = ConvertEventData<EventRetirement>(receiveBytes);
                                        break;
                                    case "STLG":
                                        eventData = ConvertEventData<EventStartLIghts>(receiveBytes);
                                        // The light count is read back from the payload just
                                        // decoded. Receiving start lights also ends any red-flag
                                        // state.
                                        LatestData.StartLights = (eventData as EventData<EventStartLIghts, PacketHeader>).Data.numLights;
                                        LatestData.RedFlagShown = false;
                                        break;
                                }
                                break;
                            case 'U':
                                switch (eventCode)
                                {
                                    case "BUTN":
                                        // Button events only update the stored button status. They
                                        // return early, so they never reach EventHistory and do
                                        // not refresh LastDataReceived.
                                        SetLastButtonStatus((ConvertEventData<EventButtons>(receiveBytes) as EventData<EventButtons, PacketHeader>).Data.buttonStatus);
                                        return false;
                                }
                                break;
                            case 'V':
                                break;
                        }

                        // "OVTK" has 'V' at index 1, which breaks out of the switch with nothing
                        // done, so it is matched here instead.
                        if (eventCode == "OVTK")
                        {
                            eventData = ConvertEventData<EventOvertake>(receiveBytes);
                        }
                    }

                    // Events without a typed payload, such as "DRSE" or "RDFL", still go into the
                    // history as a bare record with their code and the event packet's header.
                    eventData = eventData ?? new EventData<PacketHeader>();
                    eventData.m_eventStringCode = eventCode;
                    eventData.Header = LatestData.PacketEventData.Value.m_header;

                    // The list is locked on itself, so code that reads EventHistory from another
                    // thread must lock the same list object.
                    lock (LatestData.EventHistory)
                        LatestData.EventHistory.Add(eventData);
                    break;
                case PacketType.Participants:
                    LatestData.PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(receiveBytes);
                    LatestData.PacketParticipantsDataReceived = DateTime.Now;
                    break;
                case PacketType.CarSetups:
                    LatestData.PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(receiveBytes);
                    LatestData.PacketCarSetupDataReceived = DateTime.Now;
                    break;
                case PacketType.CarTelemetry:
                    _logger.Debug("当前转数学：");
                    LatestData.PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(receiveBytes);
                    LatestData.PacketCarTelemetryDataReceived = DateTime.Now;

                    break;
                case PacketType.CarStatus:
                    LatestData.PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(receiveBytes);
                    LatestData.PacketCarStatusDataReceived = DateTime.Now;
                    break;
                case PacketType.FinalClassification:
                    LatestData.PacketFinalClassificationData = PacketUtilities.ConvertToPacket<PacketFinalClassificationData>(receiveBytes);
                    LatestData.PacketFinalClassificationReceived = DateTime.Now;
                    break;
                case PacketType.LobbyInfo:
                    LatestData.PacketLobbyInfoData = PacketUtilities.ConvertToPacket<PacketLobbyInfoData>(receiveBytes);
                    LatestData.PacketLobbyInfoDataReceived = DateTime.Now;
                    break;
                case PacketType.CarDamage:
                    LatestData.PacketCarDamageData = PacketUtilities.ConvertToPacket<PacketCarDamageData>(receiveBytes);
                    LatestData.PacketCarDamageDataReceived = DateTime.Now;
                    break;
                case PacketType.SessionHistory:
                    //车辆历程
                    var historyData = PacketUtilities.ConvertToPacket<PacketSessionHistoryData>(receiveBytes);
                    // Takes the tyre-sets lock and then the history lock. Any code that holds both
                    // must take them in this order, or it can deadlock with this thread.
                    lock (LatestData.PacketTyreSetsData)
                    {
                        lock (LatestData.PacketSessionHistoryData)
                            LatestData.PacketSessionHistoryData[historyData.m_carIdx] = historyData;
                    }
                    LatestData.PacketSessionHistoryDataReceived = DateTime.Now;
                    break;
                case PacketType.TyreSets:
                    //车辆轮胎
                    var tyreset = PacketUtilities.ConvertToPacket<PacketTyreSetsData>(receiveBytes);
                    lock (LatestData.PacketTyreSetsData)
                        LatestData.PacketTyreSetsData[tyreset.m_carIdx] = tyreset;
                    CarIndex = tyreset.m_carIdx;
                    LatestData.PacketTyreSetsDataReceived = DateTime.Now;
                    break;
                case PacketType.MotionEx:
                    LatestData.PacketMotionExData = PacketUtilities.ConvertToPacket<PacketMotionExData>(receiveBytes);
                    LatestData.PacketMotionExDataReceived = DateTime.Now;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Returns whether format equals expected; as a side effect, the first mismatch sets
        /// wrongFormat.
        /// </summary>
        public bool CheckFormat(int format, int expected)
        {
            if (format != expected && !wrongFormat)
            {
                wrongFormat = true;
            }
            return format == expected;
        }
        private int CarIndex = 0;

        #region 数据处理

        /// <summary>
        /// Each block runs only once its packet has arrived, and it picks the player's entry using
        /// that same packet's header index. Any exception is swallowed, and the model is not
        /// published for that datagram.
        /// </summary>
        private void DataParser()
        {
            try
            {
                //自己的车辆
                if (LatestData != null && LatestData.PacketCarTelemetryData != null)
                {
                    var telemetryData = LatestData.PacketCarTelemetryData.Value.m_carTelemetryData[LatestData.PacketCarTelemetryData.Value.m_header.m_playerCarIndex];

                    //左前轮
                    pluginDateModel.Speed = telemetryData.m_speed.ToString("0");
                    pluginDateModel.Gear = telemetryData.m_gear.ToString();
                    pluginDateModel.RPM = telemetryData.m_engineRPM.ToString("0");
                    TireTemperature leftFront = new TireTemperature();
                    // The telemetry gives one surface temperature per wheel, so the same value is
                    // copied into all three zones of each tyre.
                    leftFront.Left = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_LEFT];
                    leftFront.Center = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_LEFT];
                    leftFront.Right = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_LEFT];
                    pluginDateModel.LeftFontTyre = leftFront;
                    //右前轮
                    TireTemperature rightFront = new TireTemperature();
                    rightFront.Left = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_RIGHT];
                    rightFront.Center = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_RIGHT];
                    rightFront.Right = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_FRONT_RIGHT];
                    pluginDateModel.RightFontTyre = rightFront;
                    //左后轮
                    TireTemperature leftBack = new TireTemperature();
                    leftBack.Left = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_LEFT];
                    leftBack.Center = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_LEFT];
                    leftBack.Right = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_LEFT];
                    pluginDateModel.LeftBackTyre = leftBack;
                    //右后轮
                    TireTemperature rightBack = new TireTemperature();
                    rightBack.Left = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_RIGHT];
                    rightBack.Center = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_RIGHT];
                    rightBack.Right = telemetryData.m_tyresSurfaceTemperature[Consts.WHEEL_REAR_RIGHT];
                    pluginDateModel.RightBackTyre = rightBack;
                    // Pressure is scaled by 0.0689 and formatted with en-US so the decimal
                    // separator is always a dot. For example, 23.0 gives 1.5847, shown as "1.58".
                    pluginDateModel.LeftFontTirePressure = (telemetryData.m_tyresPressure[Consts.WHEEL_FRONT_LEFT] * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                    pluginDateModel.RightFontTirePressure = (telemetryData.m_tyresPressure[Consts.WHEEL_FRONT_RIGHT] * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                    pluginDateModel.LeftBackTirePressure = (telemetryData.m_tyresPressure[Consts.WHEEL_REAR_LEFT] * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                    pluginDateModel.RightBackTirePressure = (telemetryData.m_tyresPressure[Consts.WHEEL_REAR_RIGHT] * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                }

                //自己的车设置信息
                if (LatestData != null && LatestData.PacketCarSetupData != null)
                {
                    var carSetupData = LatestData.PacketCarSetupData.Value.m_carSetups[LatestData.PacketCarSetupData.Value.m_header.m_playerCarIndex];

                    pluginDateModel.frontBrakeBias = carSetupData.m_brakeBias;
                }

                //自己的车辆状态
                if (LatestData != null && LatestData.PacketCarStatusData != null)
                {
                    var statusData = LatestData.PacketCarStatusData.Value.m_carStatusData[LatestData.PacketCarStatusData.Value.m_header.m_playerCarIndex];

                    pluginDateModel.fuelRemainingLaps = statusData.m_fuelRemainingLaps;
                    pluginDateModel.fuelRemaining = statusData.m_fuelInTank;
                    // Any non-zero limiter status maps to 1.
                    pluginDateModel.PitLimiterOn = statusData.m_pitLimiterStatus > 0 ? 1 : 0;
                    pluginDateModel.TCLevel = statusData.m_tractionControl;
                    pluginDateModel.TC1 = statusData.m_tractionControl > 0 ? "1" : "0";
                    // Only on or off is kept here: any level above 0 becomes 1.
                    pluginDateModel.ABSLevel = statusData.m_antiLockBrakes > 0 ? 1 : 0;
                    pluginDateModel.fuelMix = statusData.m_fuelMix.ToString();
                    pluginDateModel.MaxRPM = statusData.m_maxRPM.ToString();
                    pluginDateModel.DRSAllow = statusData.m_drsAllowed;
                    // Share of the 4 MJ store that is left. For example, 3,000,000 / 4,000,000 =
                    // 0.75.
                    pluginDateModel.ERSStoreEnergyPercent = statusData.m_ersStoreEnergy / 4000000f;
                    pluginDateModel.ersDeployedThisLap = statusData.m_ersDeployedThisLap;
                    pluginDateModel.ersDeployMode = statusData.m_ersDeployMode;
                    pluginDateModel.ersStoreEnergy = statusData.m_ersStoreEnergy;

                    // Maps 1 to 0, 2 to 2 and 3 to 1. Any other value leaves flag as it was,
                    // because the model object is reused.
                    switch (statusData.m_vehicleFiaFlags)
                    {
                        case 1:
                            pluginDateModel.flag = 0;
                            break;
                        case 2:
                            pluginDateModel.flag = 2;
                            break;
                        case 3:
                            pluginDateModel.flag = 1;
                            break;
                    }
                }

                //自己的车单圈数据
                if (LatestData != null && LatestData.PacketLapData != null)
                {
                    var lapData = LatestData.PacketLapData.Value.m_lapData[LatestData.PacketLapData.Value.m_header.m_playerCarIndex];
                    var LastLapTimeSpan = TimeSpanFromMilliseconds(Convert.ToInt32(lapData.m_lastLapTimeInMS));
                    basetimelap = LastLapTimeSpan;
                    // Shown as mm:ss:fff using only the Minutes component, so whole hours are
                    // dropped. For example, 83456 ms gives 1 min 23 s 456 ms, shown as
                    // "01:23:456".
                    pluginDateModel.LastLapTime = LastLapTimeSpan.Minutes.ToString().PadLeft(2, '0') + ":" +
                        LastLapTimeSpan.Seconds.ToString().PadLeft(2, '0') + ":" +
                        LastLapTimeSpan.Milliseconds.ToString().PadLeft(3, '0');

                    var CurrentLapTimeSpan = TimeSpanFromMilliseconds(Convert.ToInt32(lapData.m_currentLapTimeInMS));
                    pluginDateModel.CurrentLaptime = CurrentLapTimeSpan.Minutes.ToString().PadLeft(2, '0') + ":" +
                        CurrentLapTimeSpan.Seconds.ToString().PadLeft(2, '0') + ":" +
                        CurrentLapTimeSpan.Milliseconds.ToString().PadLeft(3, '0');
                    pluginDateModel.LapTimeCurrentSelf = lapData.m_currentLapTimeInMS;
                    pluginDateModel.LapSpeedDifference = lapData.m_deltaToCarInFrontInMS.ToString();
                }

                // Set to 1 when IsComplete() is true and the last accepted packet arrived under 30
                // seconds ago, and to 0 otherwise. It is computed even when none of the blocks
                // above ran.
                pluginDateModel.GamePaused = (LatestData.IsComplete() && (DateTime.Now - LastDataReceived).TotalSeconds < 30)? 1 : 0;
                // The same model instance is passed on every call, with fields updated in place.
                MSGActionDel.SetRegionMSG(pluginDateModel);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Both lap times go through this. A negative count gives a negative TimeSpan, and its
        /// components then format with a minus sign.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
                return TimeSpan.MaxValue;

            return TimeSpan.FromMilliseconds(milliseconds);
        }

        /// <summary>
        /// Each element of the code array is cast to one char, so a four-element code becomes a
        /// four-character string that FetchData compares against literals such as "SSTA".
        /// </summary>
        private string GetCode(PacketEventData eventData)
        {
            return new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
        }
    }
}
