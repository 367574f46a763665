/*
 * Receives F1 2021 UDP telemetry on a background thread, keeps the latest copy of each packet type
 * in the base class's LatestData container, and republishes the player car's values through
 * MSGActionDel.SetRegionMSG. OpenUdp binds the socket and starts ParseData. For each datagram,
 * ParseData reads the header, FetchData deserializes the datagram into the slot for its packet
 * type, and DataParser copies speed, gear, tyres, fuel, ERS, flag and lap times into
 * pluginDateModel. CloseUdp must follow OpenUdp; it ends the loop and releases the socket. A
 * receive or parse failure inside the loop resets LatestData instead of ending the thread.
 */
using CyneMexTool;
using GameReaderCommon;
using GameTelemetering.Config;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameTelemetering.GameLogic.F1.F12021.Packets;
using GameTelemetering.DeviceHelpers;
using NLog;

namespace GameTelemetering.GameLogic.F1.F12021
{
    /// <summary>
    /// Through the generic base, LatestData is an F12021TelemetryContainer and headers are read as
    /// PacketHeader.
    /// </summary>
    class F12021Packet : F1XXXTelemetryReaderBase<F12021TelemetryContainer, PacketHeader>
    {
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One instance is kept for the reader's lifetime, so a field that the current packets
        /// don't refresh keeps its last published value.
        /// </summary>
        private PluginDateModel pluginDateModel = new PluginDateModel();
        private Thread thread_dr;

        USBConnectHelper _helper;

        public byte TC = 0;
        public byte ABS;
        public ushort speed;
        private bool isABSDaYu0 = false;
        private bool isTCDaYu0 = false;

        /// <summary>
        /// Turns each byte of the event code into one char with no text decoding, so bytes
        /// 'S','S','T','A' give "SSTA"; FetchData compares the result against four-letter codes.
        /// </summary>
        public string GetCode(PacketEventData eventData)
        {
            string code = new string(eventData.m_eventStringCode.Select(i => (char)i).ToArray());
            return code;
        }



        #region MEM_TEST
        public float[] wheelSlip = new float[4];
        public float[] wheelspeed = new float[4];
        private bool isWheelSlip;
        private bool isWheelLock;
        private float slipRaito = 1.0F;
        #endregion

        public F12021Packet(USBConnectHelper helper)
        {
            _helper = helper;

        }

        /// <summary>
        /// Starts as Any:0 so Receive accepts any sender; each Receive overwrites it with the
        /// sender of the datagram just read.
        /// </summary>
        IPEndPoint RemoteIpEndPoint;
        /// <summary>
        /// Shared between the receive thread and CloseUdp: ParseData sets it while looping, and
        /// CloseUdp can force it false to stop the loop.
        /// </summary>
        bool _running;
        bool _canRun;
        UdpClient receivingUdpClient;
        byte[] receiveBytes;
        public void OpenUdp()
        {
            _canRun = true;
            //解析数据
            if (PublicStaticModel.PublicPortNumberF12022 != 20777)
            {
                // UdpClient(int) listens on all local interfaces at the configured port, which is
                // 20777 on the else branch.
                receivingUdpClient = new UdpClient(PublicStaticModel.PublicPortNumberF12022);
            }
            else
            {
                receivingUdpClient = new UdpClient(20777);
            }
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            thread_dr = new Thread(new ThreadStart(ParseData));
            //设置为后台线程
            thread_dr.IsBackground = true;
            // As a background thread, the receive loop does not keep the process alive on exit.
            thread_dr.Start();
        }


        public void CloseUdp()
        {
            _canRun = false;
            var count = 0;
            // Polls every 100 ms for ParseData to clear _running. Count goes 0→11 with 11 sleeps,
            // about 1.1 s, and then the flag is forced false.
            while (_running)
            {
                if (count > 10)
                {
                    _running = false;
                }
                else
                {
                    count++;
                    Thread.Sleep(100);
                }

            }
            // Disposing the socket makes a blocked Receive throw, and ParseData's general catch
            // handles that exception. Because _running is already false, the loop then exits.
            receivingUdpClient.Dispose();
            // Thread.Abort raises ThreadAbortException in the receive thread, and ParseData's
            // catch turns that into a break.
            thread_dr.Abort();
        }
        public void ParseData()
        {
            _running = true;
            while (_running)
            {
                if (receivingUdpClient != null)
                {
                    try
                    {
                        // Blocks until a datagram arrives, so the loop runs once per received
                        // packet.
                        receiveBytes = receivingUdpClient.Receive(ref RemoteIpEndPoint);

                        // The header is read from the start of the buffer; its packet id and
                        // format drive FetchData.
                        var header = PacketUtilities.ConvertToPacket<PacketHeader>(receiveBytes);
                        // LastDataReceived moves only when FetchData returns true. A wrong format,
                        // a session-start event or a button event does not refresh it.
                        if (FetchData(receiveBytes, header))
                        {
                            LastDataReceived = DateTime.Now;
                        }
                        // Runs after every datagram, including rejected ones, so the model is
                        // republished from whatever LatestData currently holds.
                        DataParser();
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort from CloseUdp leaves the loop rather than being swallowed by
                        // the general catch below.
                        break;
                    }
                    catch (Exception)
                    {
                        // Any other failure, such as a short datagram or a disposed socket, clears
                        // the stored packets and keeps looping.
                        ResetLatestData();
                    }
                }
                else
                {
                    // With no socket yet, the thread waits a second per check instead of spinning.
                    Thread.Sleep(1000);
                }
            }
            _running = false;
        }
        protected bool FetchData(byte[] receiveBytes, PacketHeader header)
        {
            PacketType packetType = (PacketType)header.m_packetId;

            // Packets whose m_packetFormat is not 2021 return false before anything is stored.
            if (!CheckFormat(header.m_packetFormat, 2021))
            {
                return false;
            }

            switch (packetType)
            {
                case PacketType.Motion:

                    // Each case deserializes the whole datagram into that packet's struct and
                    // stamps when it arrived. IsComplete later uses those stamps.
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


                    string eventCode = GetCode(LatestData.PacketEventData.Value);



                    // A session-start event clears all stored packets and returns false, so it is
                    // neither recorded in EventHistory nor counted as fresh data.
                    if (GetCode(LatestData.PacketEventData.Value) == "SSTA")
                    {
                        ResetLatestData();
                        return false;
                    }

                    EventData<PacketHeader> testEventData = null;
                    if (eventCode != null && eventCode.Length == 4)
                    {
                        // Dispatches on the first letter, then on the full code. 'Q' and any
                        // unmatched code leave testEventData null and are recorded as a plain
                        // event.
                        switch (eventCode[0])
                        {
                            case 'Q':
                                break;
                            case 'B':
                                if (eventCode == "BUTN")
                                {
                                    // Button events only update the button state through the base
                                    // class. They return false, so they never reach EventHistory
                                    // or refresh LastDataReceived.
                                    SetLastButtonStatus((ConvertEventData<EventButtons>(receiveBytes) as EventData<EventButtons, PacketHeader>).Data.m_buttonStatus);
                                    return false;
                                }
                                else
                                {
                                    break;
                                }
                            case 'F':
                                if (eventCode == "FTLP")
                                {
                                    testEventData = ConvertEventData<EventFastestLap>(receiveBytes);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            case 'P':
                                if (eventCode == "PENA")
                                {
                                    testEventData = ConvertEventData<EventPenalty>(receiveBytes);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            case 'R':
                                switch (eventCode)
                                {
                                    case "RTMT":
                                        testEventData = ConvertEventData<EventRetirement>(receiveBytes);
                                        break;
                                    case "RCWN":
                                        testEventData = ConvertEventData<EventRaceWinner>(receiveBytes);
                                        break;
                                }
                                break;
                            case 'S':
                                if (eventCode == "SPTP")
                                {
                                    testEventData = ConvertEventData<EventSpeedTrap>(receiveBytes);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            case 'T':
                                if (eventCode == "TMPT")
                                {
                                    testEventData = ConvertEventData<EventTeamMateInPits>(receiveBytes);
                                }
                                break;
                        }
                    }

                    // Codes without a typed payload still get a generic record carrying the code
                    // and header.
                    EventData<PacketHeader> tdata = testEventData ?? new EventData<PacketHeader>();

                    tdata.m_eventStringCode = eventCode;
                    tdata.Header = LatestData.PacketEventData.Value.m_header;

                    // Every event other than SSTA and BUTN is appended here; this method never
                    // trims the list.
                    LatestData.EventHistory.Add(tdata);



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
                    PacketSessionHistoryData sessHistoryData = PacketUtilities.ConvertToPacket<PacketSessionHistoryData>(receiveBytes);
                    // History is kept per car index, so a newer packet for the same car replaces
                    // the older one.
                    LatestData.PacketSessionHistoryData[sessHistoryData.m_carIdx] = sessHistoryData;
                    LatestData.PacketSessionHistoryDataReceived = DateTime.Now;

                    break;

                // Unknown packet ids store nothing but still return true, so they still refresh
                // LastDataReceived.
                default:
                    break;
            }

            return true;
        }

        private bool wrongFormat = false;
        /// <summary>
        /// Returns whether the format matches. wrongFormat latches true on the first mismatch and
        /// is not cleared here.
        /// </summary>
        bool CheckFormat(int format, int expected)
        {
            if (format != expected && !wrongFormat)
            {
                wrongFormat = true;
            }

            return format == expected;
        }

        /// <summary>
        /// Each block reads only the packet type it checks, indexes that packet's array by its own
        /// header's m_playerCarIndex, and copies the values into pluginDateModel.
        /// </summary>
        private void DataParser()
        {
            try
            {
                if (LatestData != null && LatestData.PacketCarTelemetryData.HasValue)
                {
                    CarTelemetryData playerData = LatestData.PacketCarTelemetryData.Value.m_carTelemetryData[LatestData.PacketCarTelemetryData.Value.m_header.m_playerCarIndex];
                    pluginDateModel.Speed = ((float)playerData.m_speed).ToString("0");
                    pluginDateModel.Gear = ((float)playerData.m_gear).ToString();
                    pluginDateModel.RPM = ((float)playerData.m_engineRPM).ToString("0");
                    // Tyre arrays are ordered rear-left, rear-right, front-left, front-right, so
                    // index 2 feeds the left-front tyre. All three zones get the same surface
                    // reading.
                    pluginDateModel.LeftFontTyre = new TireTemperature()
                    {
                        Left = playerData.m_tyresSurfaceTemperature[2],
                        Center = playerData.m_tyresSurfaceTemperature[2],
                        Right = playerData.m_tyresSurfaceTemperature[2],
                    };
                    pluginDateModel.RightFontTyre = new TireTemperature()
                    {
                        Left = playerData.m_tyresSurfaceTemperature[3],
                        Center = playerData.m_tyresSurfaceTemperature[3],
                        Right = playerData.m_tyresSurfaceTemperature[3],
                    };
                    pluginDateModel.LeftBackTyre = new TireTemperature()
                    {
                        Left = playerData.m_tyresSurfaceTemperature[0],
                        Center = playerData.m_tyresSurfaceTemperature[0],
                        Right = playerData.m_tyresSurfaceTemperature[0],
                    };
                    pluginDateModel.RightBackTyre = new TireTemperature()
                    {
                        Left = playerData.m_tyresSurfaceTemperature[1],
                        Center = playerData.m_tyresSurfaceTemperature[1],
                        Right = playerData.m_tyresSurfaceTemperature[1],
                    };
                    // Pressure is scaled by 0.0689 and formatted with en-US so the decimal
                    // separator is always a dot; for example, 23.0 becomes 1.5847, shown as
                    // "1.58".
                    pluginDateModel.LeftFontTirePressure = (playerData.m_tyresPressure[2] * 0.0689f).ToString("0.00", new CultureInfo("en-US")); //压力系数
                    pluginDateModel.RightFontTirePressure = (playerData.m_tyresPressure[3] * 0.0689f).ToString("0.00", new CultureInfo("en-US")); //压力系数
                    pluginDateModel.LeftBackTirePressure = (playerData.m_tyresPressure[0] * 0.0689f).ToString("0.00", new CultureInfo("en-US")); //压力系数
                    pluginDateModel.RightBackTirePressure = (playerData.m_tyresPressure[1] * 0.0689f).ToString("0.00", new CultureInfo("en-US")); //压力系数
                }


                if (LatestData != null && LatestData.PacketCarSetupData.HasValue)
                {
                    var playerData = LatestData.PacketCarSetupData.Value.m_carSetups[LatestData.PacketCarSetupData.Value.m_header.m_playerCarIndex];
                    pluginDateModel.frontBrakeBias = playerData.m_brakeBias;
                }


                if (LatestData != null && LatestData.PacketCarStatusData.HasValue)
                {
                    CarStatusData playerData = LatestData.PacketCarStatusData.Value.m_carStatusData[LatestData.PacketCarStatusData.Value.m_header.m_playerCarIndex];
                    pluginDateModel.fuelRemainingLaps = playerData.m_fuelRemainingLaps;
                    pluginDateModel.fuelRemaining = playerData.m_fuelInTank;
                    // The pit limiter, TC1 and ABSLevel are reduced to 0/1, while TCLevel keeps
                    // the raw traction-control level.
                    pluginDateModel.PitLimiterOn = ((playerData.m_pitLimiterStatus) == 0) ? 0 : 1;
                    pluginDateModel.TCLevel = playerData.m_tractionControl;
                    pluginDateModel.TC1 = ((playerData.m_tractionControl) == 0) ? "0" : "1";
                    pluginDateModel.ABSLevel = (playerData.m_antiLockBrakes == 0) ? 0 : 1;
                    pluginDateModel.fuelMix = playerData.m_fuelMix.ToString();
                    pluginDateModel.MaxRPM = playerData.m_maxRPM.ToString();
                    pluginDateModel.DRSAllow = playerData.m_drsAllowed;
                    //ERS百分比
                    pluginDateModel.ERSStoreEnergyPercent = playerData.m_ersStoreEnergy / 4000000f;
                    // The ERS percentage set just above is the raw store divided by 4,000,000, so
                    // 2,000,000 gives 0.5; the raw store is also kept in ersStoreEnergy.
                    pluginDateModel.ersDeployedThisLap = playerData.m_ersDeployedThisLap;
                    pluginDateModel.ersDeployMode = playerData.m_ersDeployMode;
                    pluginDateModel.ersStoreEnergy = playerData.m_ersStoreEnergy;



                    // Game flag 1 publishes 0, 2 publishes 2 and 3 publishes 1. Any other value
                    // leaves the previous flag unchanged.
                    switch (playerData.m_vehicleFiaFlags)
                    {
                        //0 = none, 1 = green, 2 = blue, 3 = yellow
                        case 1: pluginDateModel.flag = 0; break;
                        case 2: pluginDateModel.flag = 2; break;
                        case 3: pluginDateModel.flag = 1; break;

                    }




                }


                if (LatestData != null && LatestData.PacketLapData.HasValue)
                {
                    LapData currentLap = LatestData.PacketLapData.Value.m_lapData[LatestData.PacketLapData.Value.m_header.m_playerCarIndex];
                    // Convert.ToInt32 throws for values outside int range. The catch at the end
                    // logs it, and this packet's model is then not published.
                    TimeSpan elapsedLastTime = TimeSpanFromMilliseconds(Convert.ToInt32(currentLap.m_lastLapTimeInMS));
                    // Formats as mm:ss:fff, so 83456 ms becomes "01:23:456". Minutes is TimeSpan's
                    // 0–59 component, so a time of an hour or more shows only the minutes past the
                    // hour.
                    pluginDateModel.LastLapTime = elapsedLastTime.Minutes.ToString().PadLeft(2, '0') + ":" + elapsedLastTime.Seconds.ToString().PadLeft(2, '0') + ":" + elapsedLastTime.Milliseconds.ToString().PadLeft(3, '0');
                    TimeSpan elapsedCurrentTime = TimeSpanFromMilliseconds(Convert.ToInt32(currentLap.m_currentLapTimeInMS));
                    pluginDateModel.CurrentLaptime = elapsedCurrentTime.Minutes.ToString().PadLeft(2, '0') + ":" + elapsedCurrentTime.Seconds.ToString().PadLeft(2, '0') + ":" + elapsedCurrentTime.Milliseconds.ToString().PadLeft(3, '0');

                    pluginDateModel.LapTimeCurrentSelf = (float)currentLap.m_currentLapTimeInMS;
                }

                // Evaluates as (IsComplete && last packet under 30 s old) ? 1 : 0, so 1 means live
                // data is flowing.
                pluginDateModel.GamePaused = LatestData.IsComplete() && ((DateTime.Now - LastDataReceived).TotalSeconds < 30) ? 1 : 0;
                // Publishing happens last, so any exception above skips the publish for this
                // datagram.
                MSGActionDel.SetRegionMSG(pluginDateModel);

            }
            catch (Exception ex)
            {
                // Errors are only logged so that the receive loop keeps going.
                _logger.Error(ex);
            }

        }

        /// <summary>
        /// Clamps to TimeSpan.MaxValue when the count exceeds the range TimeSpan can hold;
        /// otherwise converts directly.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
            {
                return TimeSpan.MaxValue;
            }
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
