/*
 * Receives KartKraft UDP datagrams on a background thread, decodes FlatBuffers frames into the
 * shared telemetry model, and drives device effects from that model. OpenUdp binds the port and
 * starts ParseData, which polls the socket and hands each identified frame to
 * TelemetryDataAnalysis. After every pass, ParseData reads the latest shared state and sends lock
 * and wheel-slip on/off commands through the USB helper. TelemetryDataAnalysis writes its working
 * model into the static ShareMedelData.SharedMedel and publishes a string-formatted copy through
 * MSGActionDel. CloseUdp must follow OpenUdp; it waits for the loop to exit before releasing the
 * socket.
 */
using CyneMexTool;
using Google.FlatBuffers;
using GameTelemetering.Config;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.ShareMedelInterface;
using NLog;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameTelemetering.GameLogic.Kartkraft
{
    /// <summary>
    /// Kartkraft遥测数据解析器
    /// </summary>
    public class KartkraftTelemetryPacket
    {
        /// <summary>
        /// Device link that receives the "lock" and "WheelSlip" commands issued from the receive
        /// loop.
        /// </summary>
        private USBConnectHelper _helper;
        private readonly ILogger _logger = LogManager
                                               .GetCurrentClassLogger();
        
        public KartkraftTelemetryPacket(USBConnectHelper helper)
        {
            _helper = helper;
        }
        /// <summary>
        /// Reused for every frame; its fields are overwritten and republished on each decoded
        /// packet.
        /// </summary>
        private PluginDateModel pluginDateModel = new PluginDateModel();

        /// <summary>
        /// Passed by ref to Receive, which overwrites it with the sender of each datagram; it
        /// starts as any address, port 0.
        /// </summary>
        private IPEndPoint RemoteIpEndPoint;
        /// <summary>
        /// True while ParseData's loop is active; CloseUdp polls it to know when the socket can be
        /// disposed.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Stop request: OpenUdp sets it, CloseUdp clears it, and the loop checks it on each pass.
        /// </summary>
        private bool _canRun;
        private UdpClient receivingUdpClient;//服务器端接收数据
        private Thread thread_dr;           //设置接收数据线程
        /// <summary>
        /// Working copy filled field by field from each frame and then assigned as a whole to
        /// ShareMedelData.SharedMedel.
        /// </summary>
        private GameTelemetering.ShareMedelInterface.SharedMedel shareMedelData;

        /// <summary>
        /// Slip-angle threshold for the WheelSlip effect; any wheel above 3 while the speed is
        /// above 5 turns it on.
        /// </summary>
        private float slipRaito = 3;



        /// <summary>
        /// 开启端口监听
        /// </summary>
        public void OpenUdp()
        {
            //允许发送数据
            _canRun = true;
            // Binds the configured KartKraft port; if binding throws, no thread is created.
            receivingUdpClient = new UdpClient(PublicStaticModel.PublicPortNumberiraKartkraft);
            RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            thread_dr = new Thread(ParseData);//开启数据接受线程
            // Background, so the receive loop does not keep the process alive on its own.
            thread_dr.IsBackground = true;
            thread_dr.Start();
        }

        public void CloseUdp()
        {
            _canRun = false;
            // Waits in 100 ms steps until ParseData has left its loop, so the socket is only
            // disposed once the loop no longer uses it.
            while (_running)
            {
                Thread.Sleep(100);
            }
            receivingUdpClient.Dispose();//先关闭端口再停止线程
            thread_dr.Abort();      //停止线程
        }

        /// <summary>
        /// 解析自定义数据包
        /// </summary>
        private void ParseData()
        {
            _running = true;
            while (_canRun)//无限循环等待数据传入
            {
                // Checking Available before Receive keeps the loop from blocking, so it can notice
                // _canRun going false; with nothing queued it sleeps 55 ms instead.
                if (receivingUdpClient.Available > 0)
                {
                    //判断是否有数据传进来
                    var datagram = receivingUdpClient.Receive(ref RemoteIpEndPoint);
                    var byteBuffer = new ByteBuffer(datagram);
                    // Only datagrams carrying the FlatBuffers file identifier are decoded; others
                    // are dropped without logging.
                    if (Frame.FrameBufferHasIdentifier(byteBuffer))
                    {
                        var frame = Frame.GetRootAsFrame(byteBuffer);

                        TelemetryDataAnalysis(frame);
                    }


                }
                else
                {
                    Thread.Sleep(55);
                }


                // The effect checks run on every pass, even when no datagram arrived, using the
                // last state published to ShareMedelData.SharedMedel, so commands are re-sent
                // about every 55 ms while idle.
                bool lockSent = false;
                if (ShareMedelData.SharedMedel.CarSpeed > 20)
                {
                    // Lock turns on when the speed is above 20 and any wheel turns slower than 10
                    // in either direction; for example, speed 30 with front-left at -4 sends true.
                    if (Math.Abs(ShareMedelData.SharedMedel.TireRps.FrontLeft) < 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.FrontRight) < 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.RearLeft) < 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.RearRight) < 10)//轮速等于0开启被动抱死
                    {
                        Console.WriteLine("dh");
                        Console.WriteLine("当前车速：" + ShareMedelData.SharedMedel.CarSpeed + "，当前轮速：" + ShareMedelData.SharedMedel.TireSpeed.RearLeft + ",当前刹车：" + ShareMedelData.SharedMedel.Brake);
                        _helper.SendDataByType("lock", true);
                        lockSent = true;
                    }
                }
                // Turns lock off when it was not just sent and the speed is below 20 or any wheel
                // exceeds 10; at a speed of exactly 20 with every wheel at exactly 10, neither
                // command is sent.
                if (!lockSent && (ShareMedelData.SharedMedel.CarSpeed < 20 || Math.Abs(ShareMedelData.SharedMedel.TireRps.FrontLeft) > 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.FrontRight) > 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.RearLeft) > 10 || Math.Abs(ShareMedelData.SharedMedel.TireRps.RearRight) > 10))//车速小于20或者轮速不等于0关闭被动抱死
                {
                    _helper.SendDataByType("lock", false);
                }
                if (ShareMedelData.SharedMedel.CarSpeed > 5)
                {
                    // Slip angles are compared as signed values against slipRaito; for example,
                    // speed 12 with rear-left at 4.2 sends WheelSlip true.
                    if (ShareMedelData.SharedMedel.TireGrip.FrontLeft > slipRaito || ShareMedelData.SharedMedel.TireGrip.FrontRight > slipRaito || ShareMedelData.SharedMedel.TireGrip.RearLeft > slipRaito || ShareMedelData.SharedMedel.TireGrip.RearRight > slipRaito)
                    {
                        Console.WriteLine(ShareMedelData.SharedMedel.CarSpeed);
                        _helper.SendDataByType("WheelSlip", true);
                        // Skips the off check, so one pass cannot send true and then false.
                        continue;
                    }
                }
                // Otherwise WheelSlip goes off if the speed is below 5 or any wheel is below the
                // threshold; at a speed of exactly 5 with every slip angle at least 3, nothing is
                // sent.
                if (ShareMedelData.SharedMedel.CarSpeed < 5 || ShareMedelData.SharedMedel.TireGrip.FrontLeft < slipRaito || ShareMedelData.SharedMedel.TireGrip.FrontRight < slipRaito || ShareMedelData.SharedMedel.TireGrip.RearLeft < slipRaito || ShareMedelData.SharedMedel.TireGrip.RearRight < slipRaito)
                {
                    _helper.SendDataByType("WheelSlip", false);
                }
            }
            // Signals CloseUdp that the loop has ended.
            _running = false;
        }

        /// <summary>
        /// 遥测数据解析
        /// </summary>
        private void TelemetryDataAnalysis(Frame frame)
        {
            try
            {
                // A frame may carry Motion, Dash, both or neither; fields of a missing section
                // keep the values from earlier frames.
                if (frame.Motion.HasValue)
                {
                    var player = new PlayerData()
                    {
                        Rotation = new Vector3<double>()
                        {
                            X = frame.Motion.Value.Pitch,
                            Y = frame.Motion.Value.Roll,
                            Z = frame.Motion.Value.Yaw
                        },
                        AngularVelocity = new Vector3<double>()
                        {
                            X = frame.Motion.Value.AngularVelocityX,
                            Y = frame.Motion.Value.AngularVelocityY,
                            Z = frame.Motion.Value.AngularVelocityZ
                        },
                        LocalVelocity = new Vector3<double>()
                        {
                            X = frame.Motion.Value.VelocityX,
                            Y = frame.Motion.Value.VelocityY,
                            Z = frame.Motion.Value.VelocityZ
                        },
                        LocalAcceleration = new Vector3<double>()
                        {
                            X = frame.Motion.Value.AccelerationX,
                            Y = frame.Motion.Value.AccelerationY,
                            Z = frame.Motion.Value.AccelerationZ
                        }

                    };
                    // Wheels 0 to 3 are read as front-left, front-right, rear-left and rear-right,
                    // and their slip angles fill TireGrip, which the receive loop uses for the
                    // WheelSlip effect.
                    var tireGrip = new TireData<float>()
                    {
                        FrontLeft = frame.Motion.Value.Wheels(0).Value.SlipAngle,
                        FrontRight = frame.Motion.Value.Wheels(1).Value.SlipAngle,
                        RearLeft = frame.Motion.Value.Wheels(2).Value.SlipAngle,
                        RearRight = frame.Motion.Value.Wheels(3).Value.SlipAngle
                    };
                    shareMedelData.WheelsLength = frame.Motion.Value.WheelsLength;
                    shareMedelData.TireGrip = tireGrip;

                    player.Velocity = new Vector3<double>()
                    {
                        X = frame.Motion.Value.WorldVelocityX,
                        Y = frame.Motion.Value.WorldVelocityY,
                        Z = frame.Motion.Value.WorldVelocityZ
                    };

                    var worldPosition = new Vector3<float>()
                    {
                        X = frame.Motion.Value.WorldPositionX,
                        Y = frame.Motion.Value.WorldPositionY,
                        Z = frame.Motion.Value.WorldPositionZ
                    };
                    shareMedelData.CarCgLocation = worldPosition;
                    shareMedelData.Player = player;
                }
                if (frame.Dash.HasValue)
                {
                    shareMedelData.EngineRps = frame.Dash.Value.Rpm;
                    shareMedelData.CarSpeed = frame.Dash.Value.Speed;
                    shareMedelData.SteerInputRaw = frame.Dash.Value.Steer;
                    shareMedelData.Throttle = frame.Dash.Value.Throttle;
                    shareMedelData.Brake = frame.Dash.Value.Brake;
                    shareMedelData.Gear = frame.Dash.Value.Gear;
                    // Pos is converted through its string form to a byte; a value outside 0 to 255
                    // throws, which the catch below handles, leaving the remaining Dash fields for
                    // this frame unset.
                    shareMedelData.IncidentPoints = byte.Parse(frame.Dash.Value.Pos.ToString());
                    shareMedelData.LapTimeBestSelf = frame.Dash.Value.BestLap;
                    shareMedelData.CurrentLapValid = Convert.ToInt32(frame.Dash.Value.CurrentLap);
                    shareMedelData.LapTimePreviousSelf = frame.Dash.Value.LastLap;
                    shareMedelData.NumberOfLaps = frame.Dash.Value.LapCount;

                }

                // Runs even without a Dash section, so these flags follow the last known RPM: any
                // positive RPM sets GamePaused to 1 and IsDriving to true.
                if (shareMedelData.EngineRps > 0)
                {
                    shareMedelData.GamePaused = 1;
                    shareMedelData.IsDriving = true;
                }
                else
                {
                    shareMedelData.GamePaused = 0;
                    shareMedelData.IsDriving = false;
                }
            }
            catch (Exception ex)
            {

                // Only the message and source are logged; execution continues, so the partly
                // updated model is still published below.
                _logger.Error("Kartkraft游戏数据解析异常，ex:" + ex.Message + ex.Source);
            }
            
            // Publishes the working copy to the static shared model that the receive loop's effect
            // checks read.
            ShareMedelData.SharedMedel = shareMedelData;

           
            pluginDateModel.Gear = shareMedelData.Gear+"";
            pluginDateModel.RPM = shareMedelData.EngineRps+"";
            // PlayerName is a byte array decoded with the platform default encoding; null yields
            // an empty string.
            pluginDateModel.Surname = shareMedelData.PlayerName == null ? string.Empty : Encoding.Default.GetString(shareMedelData.PlayerName);
            // Tire pressure, wear and temperature are not written in this method, so these carry
            // whatever values shareMedelData already holds.
            pluginDateModel.LeftFontTirePressure = shareMedelData.TirePressure.FrontLeft+"";
            pluginDateModel.RightFontTirePressure = shareMedelData.TirePressure.FrontRight + "";
            pluginDateModel.LeftBackTirePressure = shareMedelData.TirePressure.RearLeft + "";
            pluginDateModel.RightBackTirePressure = shareMedelData.TirePressure.RearRight + "";
            pluginDateModel.LeftFontTireResidue = shareMedelData.TireWear.FrontLeft + "";
            pluginDateModel.RightFontTireResidue =shareMedelData.TireWear.FrontRight + "";
            pluginDateModel.LeftBackTireResidue = shareMedelData.TireWear.RearLeft + "";
            pluginDateModel.RightBackTireResidue = shareMedelData.TireWear.RearRight + "";
            TireTemperature F_Left_temp = new TireTemperature
            {
                Left = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Left,
                Center = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Center,
                Right = shareMedelData.TireTemp.FrontLeft.CurrentTemp.Right

            };
            pluginDateModel.LeftFontTyre = F_Left_temp;
            TireTemperature F_Right_temp = new TireTemperature
            {
                Left = shareMedelData.TireTemp.FrontRight.CurrentTemp.Left,
                Center = shareMedelData.TireTemp.FrontRight.CurrentTemp.Center,
                Right = shareMedelData.TireTemp.FrontRight.CurrentTemp.Right

            };
            pluginDateModel.RightFontTyre = F_Right_temp;
            TireTemperature R_Left_temp = new TireTemperature
            {
                Left = shareMedelData.TireTemp.RearLeft.CurrentTemp.Left,
                Center = shareMedelData.TireTemp.RearLeft.CurrentTemp.Center,
                Right = shareMedelData.TireTemp.RearLeft.CurrentTemp.Right

            };
            pluginDateModel.LeftBackTyre = R_Left_temp;
            TireTemperature R_Right_temp = new TireTemperature
            {
                Left = shareMedelData.TireTemp.RearRight.CurrentTemp.Left,
                Center = shareMedelData.TireTemp.RearRight.CurrentTemp.Center,
                Right = shareMedelData.TireTemp.RearRight.CurrentTemp.Right

            };
            pluginDateModel.RightBackTyre = R_Right_temp;

            pluginDateModel.EngineMode = shareMedelData.EngineMapSetting.ToString();
            // TC1 is taken from GearDashboard and TC2 from Gear, as assigned here.
            pluginDateModel.TC1 = shareMedelData.GearDashboard.ToString();
            pluginDateModel.TC2 = shareMedelData.Gear.ToString();
            pluginDateModel.ABS = shareMedelData.AidSettings.Abs.ToString();
            pluginDateModel.TireWearLeftFont = shareMedelData.TireWear.FrontLeft.ToString();
            pluginDateModel.TireWearRightFont = shareMedelData.TireWear.FrontRight.ToString();
            pluginDateModel.TireWearLeftBack = shareMedelData.TireWear.RearLeft.ToString();
            pluginDateModel.TireWearRightBack = shareMedelData.TireWear.RearRight.ToString();
            pluginDateModel.LastLapTime = shareMedelData.LapTimePreviousSelf.ToString();
            pluginDateModel.Speed = shareMedelData.CarSpeed.ToString();
            pluginDateModel.GamePaused = shareMedelData.GamePaused;
            // Hands the filled plugin model on; the same instance is passed for every frame.
            MSGActionDel.SetRegionMSG(pluginDateModel);
        }
    }
}
