/*
 * Receives the game's UDP telemetry on a background thread, decodes each datagram and drives two
 * on/off device signals from it. OpenUdp binds the socket and starts ParseData, which blocks on
 * each datagram, passes it to TelemetryPacketDecoder and then reads the freshly published static
 * ShareMedelData.SharedMedel to send "lock" and "WheelSlip" states through the USB helper. The
 * decoder fills shareMedelData field by field in wire order, publishes it, and copies a display
 * subset into pluginDateModel for SetRegionMSG. CloseUdp stops the loop through the shared
 * _canRun/_running flags before disposing the socket.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using NLog;
using GameTelemetering.ShareMedelInterface;
using System.Diagnostics;
using System.Windows;
using System.Configuration;
using System.IO;
using System.Globalization;
namespace GameTelemetering.GameLogic.ForzaHorizon5
{
    public class ForzaHorizon5Packet
    {
        private StringBuilder sbMsg = new StringBuilder();
        //声明变量
        private DeviceHelpers.USBConnectHelper _helper;
        private IPEndPoint commonReceiveIPEndPoint;
        //声明线程
        private System.Threading.Thread thread_dr;
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        //声明upd对象
        private UdpClient receivingUdpClient;
        private Byte[] commonMsgBuff;
        /// <summary>
        /// Starts as Any:0 in OpenUdp; each Receive overwrites it by ref with the sender of the
        /// latest datagram.
        /// </summary>
        private System.Net.IPEndPoint RemoteIpEndPoint;
        //线程状态
        private bool _running;
        private float slipRaito = 3;
        private double ForzaHorizon5Look = Convert.ToDouble(GetAppConfig("ForzaHorizon5Look"), new System.Globalization.CultureInfo("en-US"));
        /// <summary>
        /// Threshold for the absolute TireGrip of each wheel in the WheelSlip check, read the same
        /// way as the lock threshold.
        /// </summary>
        private double ForzaHorizon5WheelSlip = Convert.ToDouble(GetAppConfig("ForzaHorizon5WheelSlip"), new System.Globalization.CultureInfo("en-US"));
        /// <summary>
        /// Written by OpenUdp and CloseUdp, read by the worker loop only between datagrams, so a
        /// loop blocked in Receive does not see it until the socket is disposed.
        /// </summary>
        private bool _canRun;
        //接收数据的bit[]
        private Byte[] receiveBytes;
        /// <summary>
        /// One instance reused for every packet; fields the decoder never reads from the packet
        /// (PlayerName, TirePressure, TireWear, EngineMapSetting, AidSettings, GearDashboard) are
        /// not set anywhere in this code.
        /// </summary>
        SharedMedel shareMedelData;
        /// <summary>
        /// Single display model overwritten on each packet and passed to SetRegionMSG, so every
        /// call hands over the same object.
        /// </summary>
        CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();
        /// <summary>
        /// Only stores the helper; no socket or thread exists until OpenUdp is called.
        /// </summary>
        public ForzaHorizon5Packet(DeviceHelpers.USBConnectHelper helper)
        {
            _helper = helper;
        }
        public void OpenUdp()
        {
            _canRun = true;
            // The port comes from shared static configuration; if it is already bound, the
            // UdpClient constructor throws a SocketException and no thread is started.
            receivingUdpClient = new UdpClient(Config.PublicStaticModel.PublicPortNumberiraForzaHorizon5);
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            //初始化线程，并设置为守护线程
            thread_dr = new System.Threading.Thread(ParseData);
            thread_dr.IsBackground = true;
            thread_dr.Start();
        }
        public void CloseUdp()
        {
            // Clearing the flag ends the loop after the current datagram is handled.
            _canRun = false;

            // Waits in 100 ms steps: i climbs from 0 to 10 with a sleep each time, and at i = 11
            // _running is forced false, so the wait ends after about 1.1 seconds even if the
            // worker is still blocked in Receive.
            int i = 0;
            while (_running)
            {
                if (i > 10)
                {
                    _running = false;
                }
                else
                {
                    i++;
                    System.Threading.Thread.Sleep(100);
                }
            }

            // Disposing the socket makes a pending Receive throw, which the catch in ParseData
            // turns into a return that ends the thread.
            receivingUdpClient.Dispose();
            thread_dr.Abort();
        }

        //处理方法
        public void ParseData()
        {
            // Set on the worker thread so CloseUdp can wait for the loop to finish; an exit
            // through the Receive catch returns without clearing it, which is why CloseUdp has its
            // own timeout.
            _running = true;
            while (_canRun)
            {
                try
                {
                    // Blocks until a datagram arrives; any exception, including the one from
                    // disposal, ends the thread without logging.
                    receiveBytes = receivingUdpClient.Receive(ref RemoteIpEndPoint);
                }
                catch (Exception)
                {
                    return;
                }


                // Must run before the checks below, which read the static model this call
                // publishes; if decoding fails, they see the previous packet's values.
                TelemetryPacketDecoder(receiveBytes);
                // Lock on when speed is above 20 km/h and any wheel's absolute scaled TireRps is
                // below the threshold, e.g. threshold 5, speed 60 and one wheel at 2 sends true.
                // The helper is called again on every packet while this holds.
                if (GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed > 20
                    && (Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.FrontLeft) < ForzaHorizon5Look
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.FrontRight) < ForzaHorizon5Look
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.RearLeft) < ForzaHorizon5Look
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.RearRight) < ForzaHorizon5Look))
                {
                    Console.WriteLine("dh");
                    Console.WriteLine("发送lock-Open当前车速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed.ToString() + "，当前轮速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireSpeed.RearLeft.ToString() + ",当前刹车：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.Brake.ToString() + "");
                    _helper.SendDataByType("lock", true);

                }
                else if (GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed < 20 || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.FrontLeft) > ForzaHorizon5Look && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.FrontRight) > ForzaHorizon5Look && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.RearLeft) > ForzaHorizon5Look && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireRps.RearRight) > ForzaHorizon5Look)
                {
                    _helper.SendDataByType("lock", false);
                }

                // WheelSlip on when speed is above 5 km/h and any wheel's absolute TireGrip
                // exceeds the threshold; the off branch below needs speed under 5 or all four
                // below it, so values exactly at 5 or at the threshold send nothing.
                if (GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed > 5
                    && (Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.FrontLeft) > ForzaHorizon5WheelSlip
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.FrontRight) > ForzaHorizon5WheelSlip
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.RearLeft) > ForzaHorizon5WheelSlip
                    || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.RearRight) > ForzaHorizon5WheelSlip))
                {
                    Console.WriteLine(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed);
                    Console.WriteLine("发送WheelSlip-open当前车速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed.ToString() + "，当前轮速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireSpeed.RearLeft.ToString() + ",当前刹车：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.Brake.ToString() + "");
                    _helper.SendDataByType("WheelSlip", true);

                }
                else if (GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed < 5 || Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.FrontLeft) < ForzaHorizon5WheelSlip && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.FrontRight) < ForzaHorizon5WheelSlip && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.RearLeft) < ForzaHorizon5WheelSlip && Math.Abs(GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.TireGrip.RearRight) < ForzaHorizon5WheelSlip)
                {
                    _helper.SendDataByType("WheelSlip", false);
                }
            }
            _running = false;
        }

        /// <summary>
        /// Static so field initializers can call it; AppSettings returns null for an absent key,
        /// and a configuration exception is printed and turns into an empty string.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string r = "";
            try
            {
                r = ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
                Console.WriteLine($"读取配置文件失败：{ex}");
            }
            return r;
        }


        /// <summary>
        /// Reads four floats starting at byte 64 and four at byte 80 using machine byte order; the
        /// last read ends at byte 96, so a shorter payload makes BitConverter throw.
        /// </summary>
        public static void ParseCarDashDynamicPacket(byte[] payload)
        {

            int tireWearOffset = 0x40;   // byte 64
            int tirePressOffset = 0x50;   // byte 80

            float[] tireWear = new float[4];
            for (int i = 0; i < 4; i++)
                tireWear[i] = BitConverter.ToSingle(payload, tireWearOffset + i * 4);

            float[] tirePress = new float[4];
            for (int i = 0; i < 4; i++)
                tirePress[i] = BitConverter.ToSingle(payload, tirePressOffset + i * 4);

            Console.WriteLine("Tire wear: " + string.Join(", ", tireWear));
            Console.WriteLine("Tire pressure: " + string.Join(", ", tirePress));
        }

        #region udp 包 转换成对象
        /// <summary>
        /// The order of the reads defines the packet layout: 4-byte fields through the lap values,
        /// then a 2-byte lap count and single bytes, 323 bytes in all. A shorter packet throws
        /// EndOfStreamException into the catch; extra trailing bytes are ignored.
        /// </summary>
        public void TelemetryPacketDecoder(byte[] packetData)
        {
            try
            {
                // BinaryReader reads little-endian values regardless of machine byte order.
                var reader = new BinaryReader(new MemoryStream(packetData));
                shareMedelData.IsDriving = reader.ReadInt32() > 0;
       
                shareMedelData.SessionTimeDuration = reader.ReadUInt32();
                shareMedelData.MaxEngineRps = reader.ReadSingle();
                // Sets a global display flag once the max engine value exceeds 1000; nothing here
                // sets it back to false.
                if (shareMedelData.MaxEngineRps > 1000)
                {
                    CyneMexTool.Model.SystemParameter.blIsShowPercentage = true;
                }
                shareMedelData.UpshiftRps = reader.ReadSingle();
                shareMedelData.EngineRps = reader.ReadSingle();

                var localAcceleration = new Vector3<float>
                {
                    X = reader.ReadSingle(),

                    Y = reader.ReadSingle(),

                    Z = reader.ReadSingle()
                };
                // Kept as float on the shared model and copied as double into the player data
                // below.
                shareMedelData.LocalAcceleration = localAcceleration;
                var player = new PlayerData();
                player.Acceleration = new Vector3<double>
                {
                    X = localAcceleration.X,

                    Y = localAcceleration.Y,

                    Z = localAcceleration.Z
                };
                player.Velocity = new Vector3<double>
                {
                    X = reader.ReadSingle(),

                    Y = reader.ReadSingle(),

                    Z = reader.ReadSingle()
                };
                player.AngularVelocity = new Vector3<double>
                {
                    X = reader.ReadSingle(),

                    Y = reader.ReadSingle(),

                    Z = reader.ReadSingle()
                };
                var carOrientation = new Orientation<float>
                {
                    Yaw = reader.ReadSingle(),

                    Pitch = reader.ReadSingle(),

                    Roll = reader.ReadSingle()
                };
                shareMedelData.CarOrientation = carOrientation;
                player.ThirdSpringSuspensionDeflectionFront = reader.ReadSingle();

                player.ThirdSpringSuspensionVelocityFront = reader.ReadSingle();

                player.ThirdSpringSuspensionDeflectionRear = reader.ReadSingle();

                player.ThirdSpringSuspensionVelocityRear = reader.ReadSingle();
                var tireSpeed = new TireData<float>
                {
                    FrontLeft = reader.ReadSingle(),

                    FrontRight = reader.ReadSingle(),

                    RearLeft = reader.ReadSingle(),

                    RearRight = reader.ReadSingle()
                };
                shareMedelData.TireSpeed = tireSpeed;
                // Each raw value is scaled by GetPerimeterCalculation, e.g. raw 10 becomes 18.84;
                // these scaled values are what the lock check compares.
                var tireRps = new TireData<float>
                {
                    FrontLeft = GetPerimeterCalculation(reader.ReadSingle()),

                    FrontRight = GetPerimeterCalculation(reader.ReadSingle()),

                    RearLeft = GetPerimeterCalculation(reader.ReadSingle()),

                    RearRight = GetPerimeterCalculation(reader.ReadSingle())
                };
                shareMedelData.TireRps = tireRps;
                // Read as 32-bit integers and stored as floats through a string round trip, so 1
                // becomes 1.0.
                var wheelOnRumbleStripRear = new TireData<float>
                {
                    FrontLeft = float.Parse(reader.ReadInt32().ToString()),

                    FrontRight = float.Parse(reader.ReadInt32().ToString()),

                    RearLeft = float.Parse(reader.ReadInt32().ToString()),

                    RearRight = float.Parse(reader.ReadInt32().ToString())
                };
                shareMedelData.WheelOnRumbleStripRear = wheelOnRumbleStripRear;
                var wheelInPuddleDepthRear = new TireData<float>
                {
                    FrontLeft = reader.ReadSingle(),

                    FrontRight = reader.ReadSingle(),

                    RearLeft = reader.ReadSingle(),

                    RearRight = reader.ReadSingle()
                };
                shareMedelData.WheelInPuddleDepthRear = wheelInPuddleDepthRear;
                var surfaceRumble = new TireData<float>
                {
                    FrontLeft = reader.ReadSingle(),

                    FrontRight = reader.ReadSingle(),

                    RearLeft = reader.ReadSingle(),

                    RearRight = reader.ReadSingle()
                };
                shareMedelData.SurfaceRumble = surfaceRumble;
                var tireGrip = new TireData<float>
                {
                    FrontLeft = reader.ReadSingle(),

                    FrontRight = reader.ReadSingle(),

                    RearLeft = reader.ReadSingle(),

                    RearRight = reader.ReadSingle()
                };
                shareMedelData.TireGrip = tireGrip;
                var tireCombinedSlipRatio = new TireData<float>
                {
                    FrontLeft = reader.ReadSingle(),

                    FrontRight = reader.ReadSingle(),

                    RearLeft = reader.ReadSingle(),

                    RearRight = reader.ReadSingle()
                };
                shareMedelData.TireCombinedSlipRatio = tireCombinedSlipRatio;
                player.SuspensionTravelMetersFrontLeft = reader.ReadSingle();

                player.SuspensionTravelMetersFrontRight = reader.ReadSingle();

                player.SuspensionTravelMetersRearLeft = reader.ReadSingle();

                player.SuspensionTravelMetersRearRight = reader.ReadSingle();


                shareMedelData.VersionMajor = reader.ReadInt32();
                // Built at its wire position but attached to the model only after the pedal bytes;
                // Convert.ToInt32 rounds the two trailing floats to the nearest integer, with
                // halves going to even, so 2.5 gives 2.
                var vehicleInfo = new DriverInfo
                {
                    CarClassRaw = reader.ReadInt32(),

                    ClassPerformanceIndex = reader.ReadInt32(),

                    DrivetrainTypeRaw = reader.ReadInt32(),

                    NumCylinders = reader.ReadInt32(),

                    CarTypeRaw = reader.ReadInt32(),

                    Unused1 = Convert.ToInt32(reader.ReadSingle()),

                    Unused2 = Convert.ToInt32(reader.ReadSingle())
                };
                shareMedelData.CarCgLocation = new Vector3<float>
                {
                    X = reader.ReadSingle(),

                    Y = reader.ReadSingle(),

                    Z = reader.ReadSingle()
                };
                // Converted to km/h here, so the 20 and 5 limits in ParseData are in km/h: 25 m/s
                // becomes 90.
                var speed = MpsToKph(reader.ReadSingle());
                shareMedelData.CarSpeed = speed;
                player.PowerMguK = reader.ReadSingle();

                player.TorqueMguK = reader.ReadSingle();
                // Only Center is read from the packet for each tire; Left and Right are never
                // assigned in this method.
                var tireTemp = new TireData<TireTempInformation>
                {
                    FrontLeft = new TireTempInformation
                    {
                        CurrentTemp = new TireTemperature<float>()
                    },
                    FrontRight = new TireTempInformation
                    {
                        CurrentTemp = new TireTemperature<float>()
                    },
                    RearLeft = new TireTempInformation
                    {
                        CurrentTemp = new TireTemperature<float>()
                    },
                    RearRight = new TireTempInformation
                    {
                        CurrentTemp = new TireTemperature<float>()
                    }
                };
                tireTemp.FrontLeft.CurrentTemp.Center = reader.ReadSingle();

                tireTemp.FrontRight.CurrentTemp.Center = reader.ReadSingle();

                tireTemp.RearLeft.CurrentTemp.Center = reader.ReadSingle();

                tireTemp.RearRight.CurrentTemp.Center = reader.ReadSingle();
                shareMedelData.TireTemp = tireTemp;
                player.PowerMguH = reader.ReadSingle();
                // Scaled by 100, so 0.42 is stored as 42.
                shareMedelData.FuelLeft = reader.ReadSingle() * 100;

                shareMedelData.LapDistance = reader.ReadSingle();
                shareMedelData.LapTimeBestSelf = float.Parse(reader.ReadSingle().ToString());

                shareMedelData.LapTimePreviousSelf = float.Parse(reader.ReadSingle().ToString());

                shareMedelData.LapTimeCurrentSelf = reader.ReadSingle();

                shareMedelData.CurrentLapValid = Convert.ToInt32(reader.ReadSingle());

                // Two bytes; every field from here to the end is a single byte.
                shareMedelData.NumberOfLaps = reader.ReadUInt16();

                shareMedelData.Position = reader.ReadByte();

                player.Accel = reader.ReadByte();

                shareMedelData.Brake = reader.ReadByte();

                shareMedelData.Clutch = reader.ReadByte();

                shareMedelData.VehicleInfo = vehicleInfo;

                shareMedelData.HandBrake = reader.ReadByte();
                var gear = reader.ReadByte();
                shareMedelData.Gear = gear;

                _logger.Debug("当前挡位：" + gear);
                // Signed byte, so steering spans -128 to 127.
                shareMedelData.SteerInputRaw = reader.ReadSByte();

                // Two trailing bytes are read and discarded, ending the fixed layout at byte 323.
                reader.ReadByte();
                reader.ReadByte();
                // A positive max engine value sets GamePaused to 1; zero or less sets it to 0 and
                // forces IsDriving false whatever the first field said.
                if (shareMedelData.MaxEngineRps > 0)
                {
                    shareMedelData.GamePaused = 1;
                }
                else
                {
                    shareMedelData.GamePaused = 0;
                    shareMedelData.IsDriving = false;
                }
                shareMedelData.Player = player;
                // The decoded model is given to the static only here; a throw before this line
                // skips the assignment, so ParseData keeps comparing the previous packet's values.
                ShareMedelData.SharedMedel = shareMedelData;
                // Gear 0 is shown as "R" and any other gear as its number, e.g. 3 gives "3".
                pluginDateModel.Gear = shareMedelData.Gear == 0 ? "R" : shareMedelData.Gear.ToString();
                // The "0" format rounds to a whole number, e.g. 6543.7 gives "6544".
                pluginDateModel.RPM = shareMedelData.EngineRps.ToString("0");
                if (shareMedelData.PlayerName !=null)
                {
                    pluginDateModel.Surname = Encoding.Default.GetString(shareMedelData.PlayerName);
                }
                
                // Pressure and wear are not read by this decoder, so these strings come from
                // whatever the shared model already holds.
                pluginDateModel.LeftFontTirePressure = shareMedelData.TirePressure.FrontLeft.ToString();
                pluginDateModel.RightFontTirePressure = shareMedelData.TirePressure.FrontRight.ToString();
                pluginDateModel.LeftBackTirePressure = shareMedelData.TirePressure.RearLeft.ToString();
                pluginDateModel.RightBackTirePressure = shareMedelData.TirePressure.RearRight.ToString();
                pluginDateModel.LeftFontTireResidue = shareMedelData.TireWear.FrontLeft.ToString();
                pluginDateModel.RightFontTireResidue = shareMedelData.TireWear.FrontRight.ToString();
                pluginDateModel.LeftBackTireResidue = shareMedelData.TireWear.RearLeft.ToString();
                pluginDateModel.RightBackTireResidue = shareMedelData.TireWear.RearRight.ToString();
                CyneMexTool.TireTemperature td = new CyneMexTool.TireTemperature();
                td.Left = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Left;
                td.Center = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Center;
                td.Right = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Right;
                pluginDateModel.LeftFontTyre = td;
                CyneMexTool.TireTemperature td1 = new CyneMexTool.TireTemperature();
                td1.Left = shareMedelData.TireTemp.FrontRight.CurrentTemp.Left;
                td1.Center = shareMedelData.TireTemp.FrontRight.CurrentTemp.Center;
                td1.Right = shareMedelData.TireTemp.FrontRight.CurrentTemp.Right;
                pluginDateModel.RightFontTyre = td1;
                CyneMexTool.TireTemperature td2 = new CyneMexTool.TireTemperature();
                td2.Left = shareMedelData.TireTemp.RearLeft.CurrentTemp.Left;
                td2.Center = shareMedelData.TireTemp.RearLeft.CurrentTemp.Center;
                td2.Right = shareMedelData.TireTemp.RearLeft.CurrentTemp.Right;
                pluginDateModel.LeftBackTyre = td2;

                CyneMexTool.TireTemperature td3 = new CyneMexTool.TireTemperature();
                td3.Left = shareMedelData.TireTemp.RearRight.CurrentTemp.Left;
                td3.Center = shareMedelData.TireTemp.RearRight.CurrentTemp.Center;
                td3.Right = shareMedelData.TireTemp.RearRight.CurrentTemp.Right;
                pluginDateModel.RightBackTyre = td3;

                // TC1 takes GearDashboard and TC2 the gear just decoded; engine map, dashboard
                // gear and ABS are not filled from the packet here.
                pluginDateModel.EngineMode = shareMedelData.EngineMapSetting.ToString();
                pluginDateModel.TC1 = shareMedelData.GearDashboard.ToString();
                pluginDateModel.TC2 = shareMedelData.Gear.ToString();
                pluginDateModel.ABS = shareMedelData.AidSettings.Abs.ToString();
                pluginDateModel.TireWearLeftFont = shareMedelData.TireWear.FrontLeft.ToString();
                pluginDateModel.TireWearRightFont = shareMedelData.TireWear.FrontRight.ToString();
                pluginDateModel.TireWearLeftBack = shareMedelData.TireWear.RearLeft.ToString();
                pluginDateModel.TireWearRightBack = shareMedelData.TireWear.RearRight.ToString();
           
                pluginDateModel.fuelRemaining = shareMedelData.FuelLeft;
                // Formats as mm:ss:fff from the Minutes, Seconds and Milliseconds parts: 83.5 s
                // gives "01:23:500", and since hours are dropped, 3725 s gives "02:05:000".
                TimeSpan lastLap = TimeSpan.FromSeconds( shareMedelData.LapTimePreviousSelf);
                pluginDateModel.LastLapTime = lastLap.Minutes.ToString().PadLeft(2, '0') + ":" + lastLap.Seconds.ToString().PadLeft(2, '0') + ":" + lastLap.Milliseconds.ToString().PadLeft(3, '0');
                TimeSpan currentLap = TimeSpan.FromSeconds(shareMedelData.LapTimeCurrentSelf);
                pluginDateModel.CurrentLaptime = currentLap.Minutes.ToString().PadLeft(2, '0') + ":" + currentLap.Seconds.ToString().PadLeft(2, '0') + ":" + currentLap.Milliseconds.ToString().PadLeft(3, '0');
                pluginDateModel.Speed = shareMedelData.CarSpeed.ToString("0");
                pluginDateModel.GamePaused = shareMedelData.GamePaused;

                // Pushes the same reused model to the display on every successfully decoded
                // packet.
                CyneMexTool.MSGActionDel.SetRegionMSG(pluginDateModel);

            }
            catch (Exception ex)
            {

                // Only the message is logged; the receive loop continues with the next datagram.
                _logger.Error("水平线5 解析数据出现异常，ex:" + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Multiplies by 0.600 and 3.14 (1.884) in double, then returns to float through a string
        /// round trip: 10 gives 18.84.
        /// </summary>
        public float GetPerimeterCalculation(float x)
        {
            return float.Parse((x * 0.600 * 3.14).ToString());
        }
        /// <summary>
        /// Converts metres per second to kilometres per hour: 10 m/s gives 36.
        /// </summary>
        public static float MpsToKph(float mps) => mps * 3.6f;
    }

}
