/*
 * Listens for UDP telemetry datagrams on a background thread and decodes each one, by the packetId
 * in its header, into the latest packet of that kind. After each datagram it sends "lock" and
 * "WheelSlip" signals to the USB helper, then copies the stored packets into a shared model and a
 * plugin model. OpenUdp binds the socket and starts ParseData on the thread. CloseUdp clears the
 * run flag, waits up to about 1.1 s for the loop to stop, then disposes the socket and aborts the
 * thread. Packet fields persist between datagrams, so DataParser always works from the last packet
 * seen of each kind.
 */
using System.Configuration;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Net;
using System;
using System.Text;
using System.Threading;
using CyneMexTool;
using GameTelemetering.DeviceHelpers;
using NLog;
using GameTelemetering.ShareMedelInterface;
using GameTelemetering.Config;

namespace GameTelemetering.GameLogic.F1.F12022
{
    /// <summary>
    /// Fields below are written by the receive thread that OpenUdp starts. The exceptions are the
    /// two run flags, which OpenUdp and CloseUdp also write from the caller's thread.
    /// </summary>
    class F12022Packet
    {
        #region 声明
        /// <summary>
        /// 线程启动方法
        /// </summary>
        private Thread thread_dr;
        private ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Receives the boolean "lock" and "WheelSlip" signals from ParseData after every datagram
        /// that gets past Receive.
        /// </summary>
        private USBConnectHelper _helper;
        public F12022Packet(USBConnectHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Copied from each status packet. It is public so code outside the receive thread can read
        /// the latest value.
        /// </summary>
        public byte TC;      // Controls throttle application (0 = off, 1 = medium, 2 = full);

        public byte ABS;      // Anti-lock brakes (0 = off, 1 = on);

        /// <summary>
        /// Player speed from the last telemetry packet. It stays 0 until one arrives, and at 0 both
        /// the lock and the slip checks take their branch that sends false.
        /// </summary>
        public ushort speed;

        /// <summary>
        /// One entry per wheel, replaced by the motion packet's arrays. DataParser treats index 2
        /// as front left, 3 as front right, 0 as rear left and 1 as rear right.
        /// </summary>
        public float[] wheelSlip = new float[4];
        /// <summary>
        /// All zero until the first motion packet. If a telemetry speed above 20 arrives before
        /// then, every wheel counts as below 5 in the lock check.
        /// </summary>
        public float[] wheelspeed = new float[4];
        bool isABSDaYu0 = false;
        bool isTCDaYu0 = false;
        bool isWheelSlip = false;
        bool isWheelLock = false;
        private float slipRaito = 1f;

        double SlipRaito = Convert.ToDouble(GetAppConfig("F1SlipRaito"), new CultureInfo("en-US"));



        /// <summary>
        /// Receive overwrites this with each sender's address. Starting at Any:0 accepts datagrams
        /// from any source.
        /// </summary>
        private IPEndPoint RemoteIpEndPoint = null;

        /// <summary>
        /// 启动状态
        /// </summary>
        private bool _running = false;

        /// <summary>
        /// 可以运行状态
        /// </summary>
        private bool _canRun = false;

        /// <summary>
        /// 接受数据
        /// </summary>
        UdpClient receivingUdpClient;

        #region 二进制数据类型

        /// <summary>
        /// Latest decoded packet of each kind. A field is overwritten only when a datagram with
        /// that id decodes without throwing, so a failed decode keeps the previous packet.
        /// </summary>
        F12022PacketMotionData f12022PacketMotionData; // Packet 0

        F12022PacketCarTelemetryData f12022PacketCarTelemetryData; // Packet 6

        F12022PacketCarStatusData f12022PacketCarStatusData; // Packet 7

        private F12022PacketCarDamageData F12022PacketCarDamage; // Packet 10

        private F12022PacketLapData f12022PacketLapData; // Packet 2 

        private F12022PacketSessionData f12022PacketSessionData; // Packet 1

        private F12022PacketLobbyInfoData f12022PacketLobbyInfoData;//Packet 9

        private F12022PacketFinalClassificationData f12022PacketFinalClassificationData; // Packet 8


        private F12022PacketParticipantData f12022PacketParticipantData; //Packet 4

        private F12022PacketSessionHistoryData f12022PacketSessionHistoryData; //Packet 11




        #endregion

        /// <summary>
        /// Set by each successful Receive and read by every FromByteArray call in the same
        /// iteration.
        /// </summary>
        private byte[] receiveBytes;
        #endregion

        /// <summary>
        /// DataParser fills this and then publishes the same object through
        /// ShareMedelData.SharedMedel.
        /// </summary>
        private SharedMedel sharedMedel;

        /// <summary>
        /// One instance is reused for every pass and handed to MSGActionDel.SetRegionMSG at the end
        /// of DataParser. Any field a pass does not set keeps the value from an earlier pass.
        /// </summary>
        CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();

        #region UDP端口处理

        /// <summary>
        /// 打开UDP方法
        /// </summary>
        public void OpenUdp()
        {
            // Set before the thread starts, so ParseData's loop condition already holds on its
            // first check.
            _canRun = true;
            // Both branches bind the configured port, because the else branch runs only when that
            // port equals 20777.
            if (PublicStaticModel.PublicPortNumberF12022 != 20777)
            {
                receivingUdpClient = new UdpClient(PublicStaticModel.PublicPortNumberF12022);
            }
            else
            {
                receivingUdpClient = new UdpClient(20777);
            }

            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            // A background thread, so it does not keep the process alive at exit. OpenUdp returns
            // as soon as the thread starts.
            thread_dr = new Thread(this.ParseData);
            thread_dr.IsBackground = true;
            thread_dr.Start();
        }
        /// <summary>
        /// 关闭线程方法
        /// </summary>
        public void CloseUdp()
        {
            // Clearing _canRun ends ParseData at its next loop check. The wait below then polls
            // _running, which ParseData clears on its way out.
            _canRun = false;
            int retryCount = 0;
            while (_running)
            {
                // The counter starts at 0 and the limit is checked before each sleep. That makes
                // 11 sleeps of 100 ms (about 1.1 s) before the flag is cleared here, which ends
                // both this wait and ParseData's loop.
                if (retryCount > 10)
                {
                    _running = false;
                }
                else
                {
                    retryCount++;
                    Thread.Sleep(100);
                }
            }
            // Disposing the socket makes a Receive that is still blocked throw. ParseData's inner
            // catch logs that and continues, and the loop condition then sees the cleared flags.
            receivingUdpClient.Dispose();
            thread_dr.Abort();
        }
        #endregion

        #region 数据解析处理

        /// <summary>
        /// UDP数据解析
        /// </summary>
        public void ParseData()
        {
            // Set on entry so CloseUdp can tell the loop is live. Another iteration runs only
            // while both this flag and _canRun are true.
            _running = true;

            while (_running && _canRun)
            {
                // This outer try covers header decoding, the per-id decoders and the lock/slip
                // signalling. An exception in it is logged, and DataParser still runs for the same
                // iteration.
                try
                {
                    try
                    {
                        // 这里是包头
                        receiveBytes = receivingUdpClient.Receive(ref RemoteIpEndPoint);
                    }
                    catch (Exception e)
                    {
                        // Nothing new came in, so the previous datagram is not handled again.
                        _logger.Debug("F12022接收数据异常：ex:" + e.Message);
                        continue;
                    }



                    // The header is decoded from the same bytes as the full packet. Only its
                    // packetFormat and packetId are used here, to pick a decoder.
                    F12022PacketHeader header = F12022PacketHeader.FromByteArray(receiveBytes);

                    // A datagram with another format is only reported on the console, so no id
                    // branch runs. The lock and slip checks and DataParser still run, using values
                    // kept from earlier packets.
                    if (header.packetFormat != 2022)
                    {
                        Console.WriteLine(
                            $"Packet format {header.packetFormat} not supported. For now only F1 2021 is supported.");
                    }

                    // 判断方向盘旋转的速度
                    else if (header.packetId == 0) // Motion packet
                    {
                        // Only the motion packet refreshes the wheel arrays used by the lock and
                        // slip checks below. If decoding fails, the exception is swallowed and the
                        // arrays keep their earlier contents.
                        try
                        {
                            f12022PacketMotionData = F12022PacketMotionData.FromByteArray(receiveBytes);
                            wheelSlip = f12022PacketMotionData.wheelSlip;     //轮胎转速差
                            wheelspeed = f12022PacketMotionData.m_wheelSpeed;//轮胎的滚动速度
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 1) // Session packet
                    {
                        try
                        {
                            // Stored in its field and passed to DataParser. Nothing else in this
                            // loop reads it.
                            f12022PacketSessionData = F12022PacketSessionData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 2) // Lap packet
                    {
                        try
                        {
                            // Lap data supplies DataParser's lap times, lap number and the
                            // player's place.
                            f12022PacketLapData = F12022PacketLapData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 4) // Participants packed
                    {
                        try
                        {
                            // Participant data supplies the player's race number. DataParser
                            // indexes it with this packet's own playerCarIndex.
                            f12022PacketParticipantData = F12022PacketParticipantData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 6) // Car Telemetry packet
                    {
                        try
                        {
                            // This is the only datagram that changes speed. The lock and slip
                            // checks run on every datagram, so they use the last value copied
                            // here.
                            f12022PacketCarTelemetryData = F12022PacketCarTelemetryData.FromByteArray(receiveBytes);
                            speed = f12022PacketCarTelemetryData.CarTelemetryData.speed;

                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 7) // Car Status packed
                    {

                        try
                        {
                            // TC and ABS are mirrored into the public fields. DataParser reads the
                            // same values again from the stored packet.
                            f12022PacketCarStatusData = F12022PacketCarStatusData.FromByteArray(receiveBytes);
                            TC = f12022PacketCarStatusData.carStatusData.tractionControl;
                            ABS = f12022PacketCarStatusData.carStatusData.antiLockBrakes;
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 8) // Final Classification
                    {
                        try
                        {
                            f12022PacketFinalClassificationData = F12022PacketFinalClassificationData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 9) // Lobby Info packed
                    {
                        try
                        {
                            // Lobby info is kept in its field but is not among the packets handed
                            // to DataParser.
                            f12022PacketLobbyInfoData = F12022PacketLobbyInfoData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 10) // Car csrDamage packed
                    {
                        try
                        {
                            // Stored and passed to DataParser together with the other packets.
                            F12022PacketCarDamage = F12022PacketCarDamageData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    else if (header.packetId == 11) // Session History
                    {
                        try
                        {
                            // Session history supplies the best-lap time that DataParser looks up.
                            f12022PacketSessionHistoryData = F12022PacketSessionHistoryData.FromByteArray(receiveBytes);
                        }
                        catch (Exception e)
                        {
                        }
                    }


                    // Above 20 with any wheel below 5 the wheel locks and "lock" true is sent. With
                    // speed 100 and wheel speeds {30,30,30,30}, "lock" false is sent.
                    if (speed > 20 && (wheelspeed[0] < 5f || wheelspeed[1] < 5f || wheelspeed[2] < 5f || wheelspeed[3] < 5f))
                    {
                        // Example: at speed 30 with wheel speeds {3,40,40,40}, wheel 0 is below 5,
                        // so true is sent.
                        _helper.SendDataByType("lock", true);
                    }
                    else if (speed < 20 || wheelspeed[0] > 5f || wheelspeed[1] > 5f || wheelspeed[2] > 5f || wheelspeed[3] > 5f)
                    {
                        // Reached only when the first test fails. At speed exactly 20 with every
                        // wheel at exactly 5, neither condition matches and no lock message goes
                        // out on that datagram.
                        _helper.SendDataByType("lock", false);
                    }

                    // Compares slips with the configured threshold. Example: with a threshold of
                    // 0.2, speed 50 and slips {0.5,0,0,0}, wheel 0 exceeds it and true is sent.
                    if (speed > 5 && ((wheelSlip[0] > SlipRaito) || (wheelSlip[1] > SlipRaito) || (wheelSlip[2] > SlipRaito) || (wheelSlip[3] > SlipRaito)))
                    {
                        _helper.SendDataByType("WheelSlip", true);
                    }
                    else if (speed < 5 || ((wheelSlip[0] < SlipRaito) || (wheelSlip[1] < SlipRaito) || (wheelSlip[2] < SlipRaito) || (wheelSlip[3] < SlipRaito)))
                    {
                        // Reached when the first test fails and either speed is under 5 or any
                        // wheel is below the threshold. At speed exactly 5 with every slip equal
                        // to the threshold, neither message is sent.
                        _helper.SendDataByType("WheelSlip", false);
                    }

                }
                catch (Exception ex)
                {
                    // Header decoding runs inside the same try, so this catch also receives errors
                    // from malformed datagrams, not only from the signalling.
                    _logger.Debug("F12022判断暴死和打滑数据异常：ex:" + ex.Message + ex.StackTrace);
                }

                try
                {
                    // Runs once for every datagram that gets past Receive, whatever its id, so
                    // both models refresh at the datagram rate from the latest stored packets.
                    // Exceptions are dropped here, but DataParser catches and logs most of its
                    // own.
                    DataParser(f12022PacketMotionData, f12022PacketCarTelemetryData, f12022PacketCarStatusData,
                        f12022PacketLapData, F12022PacketCarDamage, f12022PacketSessionData, f12022PacketParticipantData, f12022PacketFinalClassificationData, f12022PacketSessionHistoryData);
                }
                catch (Exception ex)
                {

                }

            }
            // Cleared on exit so CloseUdp's wait can end before its retry limit.
            _running = false;
        }

        /// <summary>
        /// Returns the appSettings value for key, which is null when the key is absent. If reading
        /// the configuration throws, the error is written to the console and the empty initial
        /// value is returned.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string value = "";
            try
            {
                value = ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
                Console.WriteLine("读取配置文件失败：" + ex);
            }

            return value;
        }

        #endregion
        /// <summary>
        /// 数据解析
        /// </summary>
        /// <param name="f12022PacketMotionData"></param>
        /// <param name="f12022PacketCarTelemetryData"></param>
        /// <param name="f12022PacketCarStatusData"></param>
        /// <param name="f12022PacketLapData"></param>
        /// <param name="f12022PacketCarDamageData"></param>
        /// <param name="f12022PacketSessionData"></param>
        /// <param name="f12022PacketParticipantData"></param>
        /// <param name="f12022PacketFinalClassificationData"></param>
        /// <param name="f12022PacketSessionHistoryData"></param>
        private void DataParser(F12022PacketMotionData f12022PacketMotionData,
            F12022PacketCarTelemetryData f12022PacketCarTelemetryData,
            F12022PacketCarStatusData f12022PacketCarStatusData,
            F12022PacketLapData f12022PacketLapData,
            F12022PacketCarDamageData f12022PacketCarDamageData,
            F12022PacketSessionData f12022PacketSessionData,
            F12022PacketParticipantData f12022PacketParticipantData,
            F12022PacketFinalClassificationData f12022PacketFinalClassificationData,
            F12022PacketSessionHistoryData f12022PacketSessionHistoryData)
        {
            // Copies the stored packets into sharedMedel and then into pluginDateModel. The first
            // block covers lap, status, history and participant values in its own try. A failure
            // there skips the rest of that block, but the header and motion copies after it still
            // run.
            try
            {
                try { 
                // Lap times are copied in milliseconds without conversion.
                sharedMedel.LapTimePreviousSelf = (float)f12022PacketLapData._CarLapData.lastLapTimeInMS;
                
                sharedMedel.CurrentLapValid = f12022PacketLapData._CarLapData.currentLapNum;
                
                sharedMedel.ersStoreEnergy = f12022PacketCarStatusData.carStatusData.ersStoreEnergy;

                    sharedMedel.ERSStoreEnergyPercent = f12022PacketCarStatusData.carStatusData.ERSStoreEnergyPercent;
                    sharedMedel.SessionTimeDuration = f12022PacketCarTelemetryData.header.sessionTime;

                    sharedMedel.frontBrakeBias = f12022PacketCarStatusData.carStatusData.frontBrakeBias;
                    // Last lap time minus the time so far in this lap, in ms. Example: a last lap
                    // of 90000 with 30000 elapsed in the current one gives 60000.
                    sharedMedel.CurrentCircleTimeComparison = (long)f12022PacketLapData._CarLapData.lastLapTimeInMS - f12022PacketLapData._CarLapData.currentLapTimeInMS;

                    // 单方用户
                    DriverData newDriverData = new DriverData();
                    // A new DriverData replaces driverDataSinglePerson on each pass. It carries
                    // only the player's place, and its DriverInfo is attached at the end of this
                    // block.
                    newDriverData.Place = f12022PacketLapData._CarLapData.carPosition;


                    sharedMedel.driverDataSinglePerson = newDriverData;
                    sharedMedel.CurrentLapValid = f12022PacketLapData._CarLapData.currentLapNum;

                    // Stored as 100 minus the packet value, so a packet value of 30 is published
                    // as 70.
                    sharedMedel.ersDeployedThisLap = 100 - f12022PacketCarStatusData.carStatusData.ersDeployedThisLap;

                    // The two per-lap harvest figures are summed into one value.
                    sharedMedel.ChargedAmount = f12022PacketCarStatusData.carStatusData.ersHarvestedThisLapMGUH + f12022PacketCarStatusData.carStatusData.ERSHarvestedThisLapMGUK;


                    sharedMedel.LapTimeCurrentSelf = (float)f12022PacketLapData._CarLapData.currentLapTimeInMS;

                    sharedMedel.ErsDeployMode = f12022PacketCarStatusData.carStatusData.ersDeployMode;


                    sharedMedel.fuelRemaining = (float)f12022PacketCarStatusData.carStatusData.fuelInTank;
                    // Fuel in the tank divided by the remaining laps. Example: 30 in the tank with
                    // 15 laps left gives 2.
                    sharedMedel.FuelPerLap = f12022PacketCarStatusData.carStatusData.fuelInTank / f12022PacketCarStatusData.carStatusData.fuelRemainingLaps;
                    sharedMedel.fuelRemainingLaps = f12022PacketCarStatusData.carStatusData.fuelRemainingLaps;

                // This nested try isolates the history lookup. If it throws, the PitState copy
                // after it is skipped as well, but the driver info below still runs.
                try
                {
                    // The best lap's number counts from 1; 0 means no lap yet.
                    if (f12022PacketSessionHistoryData._SessionHistoryData.lapHistoryData != null && f12022PacketSessionHistoryData._SessionHistoryData.bestLapTimeLapNuml > 0)
                        sharedMedel.LapTimeBestLeader = f12022PacketSessionHistoryData._SessionHistoryData.lapHistoryData[f12022PacketSessionHistoryData._SessionHistoryData.bestLapTimeLapNuml - 1].lapTimeInMS;
                    // PitState takes the pit limiter status from the status packet.
                    sharedMedel.PitState = f12022PacketCarStatusData.carStatusData.pitLimiterStatus;
                }
                catch (Exception e)
                {
                }

                    // Built fresh on each pass. When the participant array is absent, CarNumber
                    // stays at its default.
                    DriverInfo driverInfo = new DriverInfo();
                    if (f12022PacketParticipantData._ParticipantData != null)
                        driverInfo.CarNumber = f12022PacketParticipantData._ParticipantData[f12022PacketParticipantData.header.playerCarIndex].raceNumber;
                    sharedMedel.driverDataSinglePerson.DriverInfo = driverInfo;
                }
                catch (Exception e)
                {
                }

                //头数据
                sharedMedel.packetFormat = f12022PacketMotionData.header.packetFormat.ToString();
                // Header fields come from the stored motion packet, so they describe the last
                // motion datagram, not necessarily the current one. SessionTimeDuration, set
                // earlier from the telemetry header, is overwritten here.
                sharedMedel.VersionMajor = f12022PacketMotionData.header.gameMajorVersion;
                sharedMedel.VersionMinor = f12022PacketMotionData.header.gameMinorVersion;
                sharedMedel.PacketId = f12022PacketMotionData.header.packetId;
                sharedMedel.SessionID = f12022PacketMotionData.header.sessionUID.ToString();
                sharedMedel.SessionTimeDuration = f12022PacketMotionData.header.sessionTime;
                sharedMedel.frameIdentifier = (int)f12022PacketMotionData.header.frameIdentifier;
                sharedMedel.playerCarIndex = f12022PacketMotionData.header.playerCarIndex;
                sharedMedel.secondaryPlayerCarIndex = f12022PacketMotionData.header.secondaryPlayerCarIndex;

                // Copied without any unit change. Whether it is above zero later decides
                // GamePaused and IsDriving.
                sharedMedel.EngineRps = f12022PacketCarTelemetryData.CarTelemetryData.engineRPM;

                #region 自我测试数据

                // Collects the player's motion vectors and suspension data. It is published as
                // sharedMedel.Player just before the shared model is handed on.
                PlayerData playerData = new PlayerData();
                // The player's entries are read at the motion header's playerCarIndex. Without the
                // per-car array, CarCgLocation, CarOrientation and the all-cars list keep their
                // previous values.
                if (f12022PacketMotionData.m_carMotionData != null)
                {
                    // 汽车测试数据
                    Vector3<float> vector3_movedata = new Vector3<float>();
                    vector3_movedata.X = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldPositionX;
                    vector3_movedata.Y = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldPositionY;
                    vector3_movedata.Z = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldPositionZ;
                    sharedMedel.CarCgLocation = vector3_movedata;
                    playerData.Velocity = new Vector3<double>()
                    {
                        X = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldVelocityX,
                        Y = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldVelocityY,
                        Z = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldVelocityZ
                    };
                    playerData.Orientation = new Vector3<double>()
                    {
                        X = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldForwardDirX,
                        Y = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldForwardDirY,
                        Z = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_worldForwardDirZ
                    };

                    Orientation<float> orientation = new Orientation<float>();
                    orientation.Yaw = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_yaw;
                    orientation.Pitch = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_pitch;
                    orientation.Roll = f12022PacketMotionData.m_carMotionData[f12022PacketMotionData.header.playerCarIndex].m_roll;
                    sharedMedel.CarOrientation = orientation;

                     // 汽车所有用户测试数据
                     //获取每一个汽车的数据信息

                    List<DriverData> driverDatas = new List<DriverData>();
                     try
                     {
                         // Builds one DriverData per array entry, in array order, so a list index
                         // equals the car index used by playerCarIndex. radianAngle packs yaw,
                         // pitch and roll into X, Y and Z.
                         foreach (var carInfo in f12022PacketMotionData.m_carMotionData)
                         {
                             DriverData driverData = new DriverData();
                             driverData.Position = new Vector3<float>();
                             driverData.Position.X = carInfo.m_worldPositionX;
                             driverData.Position.Y = carInfo.m_worldPositionY;
                             driverData.Position.Z = carInfo.m_worldPositionZ;
                             driverData.worldForwardDir = new Vector3<float>();
                             driverData.worldForwardDir.X = carInfo.m_worldForwardDirX;
                             driverData.worldForwardDir.Y = carInfo.m_worldForwardDirY;
                             driverData.worldForwardDir.Z = carInfo.m_worldForwardDirZ;
                             driverData.radianAngle = new Vector3<float>();
                             driverData.radianAngle.X = carInfo.m_yaw;
                             driverData.radianAngle.Y = carInfo.m_pitch;
                             driverData.radianAngle.Z = carInfo.m_roll;
                             driverDatas.Add(driverData);
                         }

                     }
                     catch (Exception e)
                     {

                     }


                     // If the loop throws partway, the entries built before the failure are still
                     // published.
                     sharedMedel.DriverData = driverDatas.ToArray();

                }
                // Every per-wheel copy in this method reads index 2 as FrontLeft, 3 as FrontRight,
                // 0 as RearLeft and 1 as RearRight.
                TireData<double> suspensionDeflection = new TireData<double>();

                if (f12022PacketMotionData.m_suspensionPosition != null)
                {
                    suspensionDeflection.FrontLeft = f12022PacketMotionData.m_suspensionPosition[2];
                    suspensionDeflection.FrontRight = f12022PacketMotionData.m_suspensionPosition[3];
                    suspensionDeflection.RearLeft = f12022PacketMotionData.m_suspensionPosition[0];
                    suspensionDeflection.RearRight = f12022PacketMotionData.m_suspensionPosition[1];
                    // Deflection is attached to playerData only when the array exists. The
                    // velocity, acceleration, speed and slip blocks below publish a default
                    // TireData even without data.
                    playerData.SuspensionDeflection = suspensionDeflection;
                }

                TireData<double> suspensionDeflection2 = new TireData<double>();
                if (f12022PacketMotionData.m_suspensionVelocity != null)
                {
                    suspensionDeflection2.FrontLeft = f12022PacketMotionData.m_suspensionVelocity[2];
                    suspensionDeflection2.FrontRight = f12022PacketMotionData.m_suspensionVelocity[3];
                    suspensionDeflection2.RearLeft = f12022PacketMotionData.m_suspensionVelocity[0];
                    suspensionDeflection2.RearRight = f12022PacketMotionData.m_suspensionVelocity[1];
                }
                playerData.SuspensionVelocity = suspensionDeflection2;
                TireData<double> TireGrip2 = new TireData<double>();
                if (f12022PacketMotionData.m_suspensionAcceleration != null)
                {
                    TireGrip2.FrontLeft = f12022PacketMotionData.m_suspensionAcceleration[2];
                    TireGrip2.FrontRight = f12022PacketMotionData.m_suspensionAcceleration[3];
                    TireGrip2.RearLeft = f12022PacketMotionData.m_suspensionAcceleration[0];
                    TireGrip2.RearRight = f12022PacketMotionData.m_suspensionAcceleration[1];
                }
                sharedMedel.SuspensionAcceleration = TireGrip2;
                TireData<float> TireSpeed = new TireData<float>();
                if (f12022PacketMotionData.m_wheelSpeed != null)
                {
                    TireSpeed.FrontLeft = f12022PacketMotionData.m_wheelSpeed[2];
                    TireSpeed.FrontRight = f12022PacketMotionData.m_wheelSpeed[3];
                    TireSpeed.RearLeft = f12022PacketMotionData.m_wheelSpeed[0];
                    TireSpeed.RearRight = f12022PacketMotionData.m_wheelSpeed[1];
                }
                sharedMedel.TireSpeed = TireSpeed;
                TireData<float> TireGrip = new TireData<float>();
                // The same slip values that ParseData compares with the threshold are published
                // here under TireGrip.
                if (f12022PacketMotionData.wheelSlip != null)
                {
                    TireGrip.FrontLeft = f12022PacketMotionData.wheelSlip[2];
                    TireGrip.FrontRight = f12022PacketMotionData.wheelSlip[3];
                    TireGrip.RearLeft = f12022PacketMotionData.wheelSlip[0];
                    TireGrip.RearRight = f12022PacketMotionData.wheelSlip[1];
                }
                sharedMedel.TireGrip = TireGrip;

                // Local velocity, angular velocity and angular acceleration are single fields on
                // the motion packet, not per-car entries, and are copied without a null check.
                playerData.LocalVelocity = new Vector3<double>()
                {
                    X = f12022PacketMotionData.m_localVelocityX,
                    Y = f12022PacketMotionData.m_localVelocityY,
                    Z = f12022PacketMotionData.m_localVelocityZ
                };
                playerData.AngularVelocity = new Vector3<double>()
                {
                    X = f12022PacketMotionData.m_angularVelocityX,
                    Y = f12022PacketMotionData.m_angularVelocityY,
                    Z = f12022PacketMotionData.m_angularVelocityZ
                };
                playerData.AngularAcceleration = new Vector3<double>()
                {
                    X = f12022PacketMotionData.m_angularAccelerationX,
                    Y = f12022PacketMotionData.m_angularAccelerationY,
                    Z = f12022PacketMotionData.m_angularAccelerationZ
                };
                #endregion
                // Speed is cast to int for the shared model. ParseData's lock and slip checks use
                // the same telemetry value.
                sharedMedel.CarSpeed = (int)f12022PacketCarTelemetryData.CarTelemetryData.speed;

                // Surface temperature per wheel, published as TireTemperature.
                TireData<float> EngineRps = new TireData<float>();
                if (f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature != null)
                {
                    EngineRps.FrontLeft = (float)f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[2];
                    EngineRps.FrontRight = (float)f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[3];
                    EngineRps.RearLeft = (float)f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[0];
                    EngineRps.RearRight = (float)f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[1];
                }

                sharedMedel.TireTemperature = EngineRps;

                TireData<BrakeTemp> TireTemp1 = new TireData<BrakeTemp>();
                BrakeTemp TireTemp = new BrakeTemp();
                if (f12022PacketCarTelemetryData.CarTelemetryData.brakesTemperature != null)
                {
                    TireTemp.CurrentTemp = (float)f12022PacketCarTelemetryData.CarTelemetryData.brakesTemperature[2];
                    TireTemp1.FrontLeft = TireTemp;
                    TireTemp.CurrentTemp = (float)f12022PacketCarTelemetryData.CarTelemetryData.brakesTemperature[3];
                    TireTemp1.FrontRight = TireTemp;
                    TireTemp.CurrentTemp = (float)f12022PacketCarTelemetryData.CarTelemetryData.brakesTemperature[0];
                    TireTemp1.RearLeft = TireTemp;
                    TireTemp.CurrentTemp = (float)f12022PacketCarTelemetryData.CarTelemetryData.brakesTemperature[1];
                    TireTemp1.RearRight = TireTemp;
                }


                sharedMedel.BrakeTemp = TireTemp1;

                TireData<TireTempInformation> TireTemp2 = new TireData<TireTempInformation>();


                TireTempInformation TireTemp3 = new TireTempInformation();
                TireTemp3.CurrentTemp = new TireTemperature<float>();

                // Only Center is filled, and it takes the surface temperatures. Left and Right are
                // not set anywhere in this method, so the per-tyre copies further down carry their
                // defaults.
                if (f12022PacketCarTelemetryData.CarTelemetryData.tyresInnerTemperature != null)

                {
                    TireTemp3.CurrentTemp.Center = f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[2];
                    TireTemp2.FrontLeft = TireTemp3;
                    TireTemp3.CurrentTemp.Center = f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[3];
                    TireTemp2.FrontRight = TireTemp3;
                    TireTemp3.CurrentTemp.Center = f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[0];
                    TireTemp2.RearLeft = TireTemp3;
                    TireTemp3.CurrentTemp.Center = f12022PacketCarTelemetryData.CarTelemetryData.tyresSurfaceTemperature[1];
                    TireTemp2.RearRight = TireTemp3;
                }

                sharedMedel.TireTemp = TireTemp2;

                sharedMedel.EngineWaterTemp = f12022PacketCarTelemetryData.CarTelemetryData.engineTemperature;

                TireData<float> TirePressure = new TireData<float>();

                if (f12022PacketCarTelemetryData.CarTelemetryData.tyresPressure != null)

                {
                    TirePressure.FrontLeft = f12022PacketCarTelemetryData.CarTelemetryData.tyresPressure[2];
                    TirePressure.FrontRight = f12022PacketCarTelemetryData.CarTelemetryData.tyresPressure[3];
                    TirePressure.RearLeft = f12022PacketCarTelemetryData.CarTelemetryData.tyresPressure[0];
                    TirePressure.RearRight = f12022PacketCarTelemetryData.CarTelemetryData.tyresPressure[1];

                }

                sharedMedel.TirePressure = TirePressure;

                sharedMedel.Brake = f12022PacketCarTelemetryData.CarTelemetryData.brake;
                sharedMedel.Throttle = f12022PacketCarTelemetryData.CarTelemetryData.throttle;
                sharedMedel.Clutch = f12022PacketCarTelemetryData.CarTelemetryData.clutch;
                sharedMedel.Gear = f12022PacketCarTelemetryData.CarTelemetryData.gear;
                // Traction control and ABS levels are grouped in an AidSettings object. The plugin
                // model later reads Abs from it.
                AidSettings aidSettings = new AidSettings();
                aidSettings.Tc = f12022PacketCarStatusData.carStatusData.tractionControl;
                aidSettings.Abs = f12022PacketCarStatusData.carStatusData.antiLockBrakes;
                sharedMedel.AidSettings = aidSettings;

                sharedMedel.fuelMix = f12022PacketCarStatusData.carStatusData.fuelMix.ToString();
                sharedMedel.frontBrakeBias = f12022PacketCarStatusData.carStatusData.frontBrakeBias;
                sharedMedel.PitLimiter = f12022PacketCarStatusData.carStatusData.pitLimiterStatus;
                sharedMedel.TotalMass = f12022PacketCarStatusData.carStatusData.fuelInTank;

                sharedMedel.FuelCapacity = f12022PacketCarStatusData.carStatusData.fuelCapacity;
                sharedMedel.fuelRemainingLaps = f12022PacketCarStatusData.carStatusData.fuelRemainingLaps;
                sharedMedel.MaxEngineRps = f12022PacketCarStatusData.carStatusData.maxRPM;
                sharedMedel.IdleRPM = f12022PacketCarStatusData.carStatusData.idleRPM;
                sharedMedel.MaxGears = f12022PacketCarStatusData.carStatusData.maxGears;

                // Equipped and Available come from the status packet, while Engaged comes from the
                // telemetry packet's drs value.
                DRS DRS1 = new DRS();
                DRS1.Equipped = f12022PacketCarStatusData.carStatusData.drsAllowed;
                DRS1.Available = f12022PacketCarStatusData.carStatusData.drsActivationDistance;
                DRS1.Engaged = f12022PacketCarTelemetryData.CarTelemetryData.drs;
                sharedMedel.Drs = DRS1;

                TireData<float> TireWear = new TireData<float>();

                if (f12022PacketCarStatusData.carStatusData.tyresWear != null)
                {
                    TireWear.FrontLeft = f12022PacketCarStatusData.carStatusData.tyresWear[2];
                    TireWear.FrontRight = f12022PacketCarStatusData.carStatusData.tyresWear[3];
                    TireWear.RearLeft = f12022PacketCarStatusData.carStatusData.tyresWear[0];
                    TireWear.RearRight = f12022PacketCarStatusData.carStatusData.tyresWear[1];

                }

                sharedMedel.TireWear = TireWear;

                sharedMedel.FrontTireCompoundIndex = f12022PacketCarStatusData.carStatusData.actualTyreCompound;
                sharedMedel.RearTireCompoundIndex = f12022PacketCarStatusData.carStatusData.visualTyreCompound;

                sharedMedel.tyresAgeLaps = f12022PacketCarStatusData.carStatusData.tyresAgeLaps.ToString();
                TireData<int> TireFlatspot = new TireData<int>();
                if (f12022PacketCarStatusData.carStatusData.tyresDamage != null)
                {
                    TireFlatspot.FrontLeft =  f12022PacketCarStatusData.carStatusData.tyresDamage[2];
                    TireFlatspot.FrontRight = f12022PacketCarStatusData.carStatusData.tyresDamage[3];
                    TireFlatspot.RearLeft = f12022PacketCarStatusData.carStatusData.tyresDamage[0];
                    TireFlatspot.RearRight = f12022PacketCarStatusData.carStatusData.tyresDamage[1];
                }
                sharedMedel.TireFlatspot = TireFlatspot;
                // Wing damage values are published as strings.
                sharedMedel.FrontLeftWingDamage = f12022PacketCarStatusData.carStatusData.frontLeftWingDamage.ToString();
                sharedMedel.FrontRightWingDamage = f12022PacketCarStatusData.carStatusData.frontRightWingDamage.ToString();

                sharedMedel.RearWingDamage = f12022PacketCarStatusData.carStatusData.rearWingDamage.ToString();
                CarDamage carDamage = new CarDamage();
                carDamage.Engine = f12022PacketCarStatusData.carStatusData.engineDamage;
                carDamage.Transmission = f12022PacketCarStatusData.carStatusData.gearBoxDamage;
                sharedMedel.CarDamage = carDamage;
                #region 暂时没啥用处数据
                sharedMedel.IsNetworkPaused = f12022PacketCarStatusData.carStatusData.IsNetworkPaused.ToString();
                sharedMedel.PitWindowStatus = f12022PacketCarStatusData.carStatusData.pitLimiterStatus;
                #endregion
                // An engine speed above zero sets GamePaused to 1 and IsDriving to true. Zero or
                // less sets them to 0 and false.
                if (sharedMedel.EngineRps > 0)
                {
                    sharedMedel.GamePaused = 1;
                    sharedMedel.IsDriving = true;
                }
                else
                {
                    sharedMedel.GamePaused = 0;
                    sharedMedel.IsDriving = false;
                }
                sharedMedel.Player = playerData;
                // Published before pluginDateModel is filled, so ShareMedelData already holds this
                // pass's model even if a later step throws.
                ShareMedelData.SharedMedel = sharedMedel;
                int flag = 0;
                // Status flag codes are remapped as follows: 1 becomes 0, 2 stays 2, 3 becomes 1
                // and 4 becomes 3. Any other code leaves flag at 0.
                switch (f12022PacketCarStatusData.carStatusData.vehicleFiaFlags)
                {
                    case 1:
                        flag = 0;//绿旗
                        break;
                    case 2:
                        flag = 2;//蓝旗
                        break;
                    case 3:
                        flag = 1;//黄旗
                        break;
                    case 4:
                        flag = 3;//白旗
                        break;
                }
                pluginDateModel.flag = flag;
                pluginDateModel.Gear = sharedMedel.Gear.ToString();
                pluginDateModel.RPM = sharedMedel.EngineRps.ToString();
                if (sharedMedel.PlayerName != null)
                {
                    // Only converted when PlayerName is set. Otherwise Surname keeps whatever an
                    // earlier pass stored.
                    pluginDateModel.Surname = Encoding.Default.GetString(sharedMedel.PlayerName);
                }
                // Pressure is multiplied by 0.0689 and formatted to two decimals with a period
                // separator. Example: 23.0 gives 1.5847, sent as "1.58".
                pluginDateModel.LeftFontTirePressure = (sharedMedel.TirePressure.FrontLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.RightFontTirePressure = (sharedMedel.TirePressure.FrontRight * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.LeftBackTirePressure = (sharedMedel.TirePressure.RearLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.RightBackTirePressure = (sharedMedel.TirePressure.RearRight * 0.0689f).ToString("0.00", new CultureInfo("en-US"));

                // Tyre wear fills both the Residue fields and the TireWear fields below, with the
                // same strings.
                pluginDateModel.LeftFontTireResidue = sharedMedel.TireWear.FrontLeft.ToString();
                pluginDateModel.RightFontTireResidue = sharedMedel.TireWear.FrontRight.ToString();
                pluginDateModel.LeftBackTireResidue = sharedMedel.TireWear.RearLeft.ToString();
                pluginDateModel.RightBackTireResidue = sharedMedel.TireWear.RearRight.ToString();

                // One new TireTemperature per tyre copies the three values of that wheel's
                // CurrentTemp.
                TireTemperature t = new TireTemperature();
                t.Left = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left;
                t.Center = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center;
                t.Right = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right;
                pluginDateModel.LeftFontTyre = t;

                TireTemperature t1 = new TireTemperature();
                t1.Left = sharedMedel.TireTemp.FrontRight.CurrentTemp.Left;
                t1.Center = sharedMedel.TireTemp.FrontRight.CurrentTemp.Center;
                t1.Right = sharedMedel.TireTemp.FrontRight.CurrentTemp.Right;
                pluginDateModel.RightFontTyre = t1;

                TireTemperature t2 = new TireTemperature();
                t2.Left = sharedMedel.TireTemp.RearLeft.CurrentTemp.Left;
                t2.Center = sharedMedel.TireTemp.RearLeft.CurrentTemp.Center;
                t2.Right = sharedMedel.TireTemp.RearLeft.CurrentTemp.Right;
                pluginDateModel.LeftBackTyre = t2;

                TireTemperature t3 = new TireTemperature();
                t3.Left = sharedMedel.TireTemp.RearRight.CurrentTemp.Left;
                t3.Center = sharedMedel.TireTemp.RearRight.CurrentTemp.Center;
                t3.Right = sharedMedel.TireTemp.RearRight.CurrentTemp.Right;
                pluginDateModel.RightBackTyre = t3;

                pluginDateModel.EngineMode = sharedMedel.EngineMapSetting.ToString();
                pluginDateModel.TC1 = sharedMedel.GearDashboard.ToString();
                pluginDateModel.TC2 = sharedMedel.Gear.ToString();
                pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString();

                pluginDateModel.TireWearLeftFont = sharedMedel.TireWear.FrontLeft.ToString();
                pluginDateModel.TireWearRightFont = sharedMedel.TireWear.FrontRight.ToString();
                pluginDateModel.TireWearLeftBack = sharedMedel.TireWear.RearLeft.ToString();
                pluginDateModel.TireWearRightBack = sharedMedel.TireWear.RearRight.ToString();

                pluginDateModel.CurrentCircleTimeComparison = sharedMedel.CurrentCircleTimeComparison;

                pluginDateModel.TCLevel = (float)f12022PacketCarStatusData.carStatusData.tractionControl;
                pluginDateModel.ABSLevel = (float)f12022PacketCarStatusData.carStatusData.antiLockBrakes;

                // Any limiter status above 0 is sent as 1, otherwise 0.
                pluginDateModel.PitLimiterOn = f12022PacketCarStatusData.carStatusData.pitLimiterStatus>0?1:0;
                pluginDateModel.ERSStoreEnergyPercent = f12022PacketCarStatusData.carStatusData.ERSStoreEnergyPercent;
                // A separate try, so a failure in these copies does not stop the pause, ERS-mode,
                // DRS and pit fields below from being sent.
                try
                {
                    pluginDateModel.CurrentNumber = (int)f12022PacketLapData._CarLapData.currentLapNum;

                    pluginDateModel.MaxRPM = sharedMedel.MaxEngineRps.ToString();
                    pluginDateModel.LastLapTime = sharedMedel.LapTimePreviousSelf.ToString();
                    pluginDateModel.Speed = sharedMedel.CarSpeed.ToString();
                    pluginDateModel.LapNumber = sharedMedel.CurrentLapValid;

                    pluginDateModel.ersStoreEnergy = sharedMedel.ersStoreEnergy;
                    pluginDateModel.ersDeployedThisLap = sharedMedel.ersDeployedThisLap;

                    pluginDateModel.SessionTimeDuration = sharedMedel.SessionTimeDuration;
                    pluginDateModel.frontBrakeBias = sharedMedel.frontBrakeBias/10;
                    pluginDateModel.Ranking = sharedMedel.driverDataSinglePerson.Place;
                    pluginDateModel.LapTimeCurrentSelf = sharedMedel.LapTimeCurrentSelf;

                    pluginDateModel.fuelRemaining = sharedMedel.fuelRemaining;
                    pluginDateModel.FuelPerLap = sharedMedel.FuelPerLap;
                    pluginDateModel.fuelRemainingLaps = sharedMedel.fuelRemainingLaps;

                    pluginDateModel.Number = sharedMedel.driverDataSinglePerson.DriverInfo.CarNumber;
                    pluginDateModel.fuelMix = sharedMedel.fuelMix;
                }
                catch (Exception e)
                {
                }
                pluginDateModel.GamePaused = sharedMedel.GamePaused;
                // Deploy mode 3 is sent as 1; every other mode is sent as 0.
                if (f12022PacketCarStatusData.carStatusData.ersDeployMode == 3)
                {
                    pluginDateModel.ersDeployMode = 1;
                }
                else
                {
                    pluginDateModel.ersDeployMode = 0;

                }


                pluginDateModel.DRSAllow = f12022PacketCarStatusData.carStatusData.drsAllowed;

                // When the status packet's drsAllowed is 1, DRSOpen is forced to 1. Otherwise it
                // follows the telemetry packet's engaged value.
                if (f12022PacketCarStatusData.carStatusData.drsAllowed == 1)
                {
                    pluginDateModel.DRSOpen = 1;

                }
                else
                {
                    pluginDateModel.DRSOpen = sharedMedel.Drs.Engaged;
                }
                pluginDateModel.PitState = sharedMedel.PitState;
                // Called once per DataParser pass that reaches this point, which is once per
                // received datagram.
                MSGActionDel.SetRegionMSG(pluginDateModel);

            }
            catch (Exception ex)
            {
                // Any exception outside the nested tries ends the pass here. pluginDateModel is
                // then not sent for that datagram, though the shared model may already have been
                // published.
                _logger.Error("F12022数据解析异常，ex:" + ex.Message + ex.Source);


            }

        }


    }
}
