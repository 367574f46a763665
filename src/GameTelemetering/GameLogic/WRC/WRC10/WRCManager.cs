/*
 * Reads WRC telemetry from a named shared-memory block and turns each raw sample into the speed,
 * RPM, gear, acceleration and wheel feedback values that the game-manager base class asks for.
 * ReadStart runs a blocking loop. Each pass moves the previous sample into OldData and stores the
 * new one with a timestamp in NewData. While the reader reports running, the pass also formats
 * speed, RPM, max RPM and gear into one shared plugin model and pushes it through MSGActionDel.
 * ReadStop ends that loop, waits for it to exit and then disposes the reader.
 */
using CyneMexTool;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.Utils.ComputeOpponents;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace GameTelemetering.GameLogic.WRC.WRC10
{
    public class WRCManager : SimpleGameManagerBase<WrcTelemetry, SharedMemoryReader<WrcTelemetry>>
    {
        /// <summary>
        /// The time the sequence number last changed, and the value it changed to, for
        /// IsGameInRace. Both start at their defaults, so a first sample whose sequence_number is 0
        /// never counts as a change.
        /// </summary>
        private DateTime lastchange;
        private uint lastvalue;
        private USBConnectHelper _helper;
        public WRCManager(USBConnectHelper helper)
        {
            _helper = helper;
            // The reader starts here, so shared memory is read from construction on and not just
            // from ReadStart; Exit disposes it.
            datareader = new SharedMemoryReader<WrcTelemetry>("Local\\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg");
            datareader.Start();
        }
        public override void Exit()
        {
            datareader?.Dispose();
        }

        [NotAvailable]
        public override bool? GD_PushToPassActive()
        {
            return null;
        }
        [NotAvailable]
        protected override double? GD_AccelerationSway()
        {
            return NewData.Raw.acceleration[0];
        }

        [NotAvailable]
        protected override double? GD_AccelerationHeave()
        {
            return NewData.Raw.acceleration[1];
        }

        [NotAvailable]
        protected override double? GD_AccelerationSurge()
        {
            return NewData.Raw.acceleration[2];
        }

        protected override double GD_OrientationPitch()
        {
            return 0;
        }

        protected override double GD_OrientationRoll()
        {
            return 0;
        }

        protected override double GD_OrientationYaw()
        {
            return 0;
        }
        /// <summary>
        /// Raw RPM fields are multiplied by 10 before use, so a raw 650 gives 6500.
        /// </summary>
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.engine_max_rpm * 10;
        }
        protected override double GD_Rpms()
        {
            return NewData.Raw.engine_rpm * 10;
        }

        /// <summary>
        /// Speed is the length of the velocity vector times 3.6, the factor from metres per second
        /// to km/h, so a velocity of (3, 4, 0) has length 5 and gives 18.
        /// </summary>
        protected override double GD_SpeedKmh()
        {
            return Math.Sqrt(NewData.Raw.velocity.Sum(i => i * i)) * 3.6;
        }
        /// <summary>
        /// One model instance is reused by every GetDataParser call, and each call overwrites its
        /// fields before passing it on.
        /// </summary>
        private CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities { Gear = true, RPM = true, Speed = true, SuspensionVelocity = true, WheelsRPS = true, Sway = true, GroundSpeed = true, };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // The local data hides the field, so this.data below means the stored OldData/NewData
            // pair. Until two samples exist (the first ReadStart pass leaves OldData null), every
            // feedback value stays at its default.
            var data = new FeedbackData();
            data.DefaultMaxSpeed = 100;

            if (this.data.NewData != null && this.data.OldData != null)
            {

                for (int i = 0; i < 4; ++i)
                {
                    data.GroundSpeed = FeedbackData.ToSpeed(NewData.Raw.velocity) * 3.6;
                    // Suspension velocity is the change in position divided by the gap between the
                    // two packet times in seconds: positions 0.10 and 0.12 taken 10 ms apart give
                    // 2.0. With equal packet times the double division yields infinity or NaN and
                    // no exception.
                    data.SuspensionVelocity[i] = ((double)NewData.Raw.suspension_position[i] - (double)OldData.Raw.suspension_position[i]) / (this.data.NewData.PacketTime - this.data.OldData.PacketTime).TotalSeconds;
                    data.WheelRPS[i] = NewData.Raw.unknown[i];
                }
            }
            return data;
        }
        protected override string GD_Gear()
        {
            // The raw gear is shifted down by one before mapping, so raw 0 reaches GetGear as -1.
            return GetGear(NewData.Raw.gear - 1);
        }
        /// <summary>
        /// 获取WRC档位，返回north库不支持的数
        /// </summary>
        /// <param name="gear"></param>
        /// <returns></returns>
        public string GetGear(int gear)
        {
            // After the shift, -1 and 10 show as R, 0 as N, and anything else as its own number,
            // so raw 1 gives N and raw 4 gives 3.
            switch (gear)
            {
                case -1:
                case 10: return "R";
                case 0: return "N";
                default: return gear.ToString();
            }
        }

        public override WrcTelemetry GetDataSample()
        {
            // The sample is held in an object variable because FillSharedMemory takes a ref
            // object; the filled result is cast back.
            object data = new WrcTelemetry();
            SharedMemoryHelper.FillSharedMemory(ref data);
            return (WrcTelemetry)data;
        }

        public override bool IsGameInRace()
        {
            // The game counts as in a race while its sequence number keeps changing: each change
            // is timestamped, and a number that stays the same for one second or longer makes this
            // return false.
            if (NewData.Raw.sequence_number != lastvalue)
            {
                lastchange = DateTime.Now;
                lastvalue = NewData.Raw.sequence_number;
            }
            return (DateTime.Now - lastchange).TotalSeconds < 1;
        }

        protected override WrcTelemetry GetNewRawData()
        {
            return datareader.Data();
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override bool IsGameRunning()
        {
            return datareader.IsRunning;
        }
        protected override void PreParseData()
        {

        }

        /// <summary>
        /// 是否循环运行
        /// </summary>
        private bool _canRun;
        /// <summary>
        /// 没有循环运行
        /// </summary>
        private bool _isRunning = true;
        /// <summary>
        /// 开始循环
        /// </summary>
        public void ReadStart()
        {
            // This blocks until ReadStop clears _canRun, so it must run on a different thread from
            // ReadStop, which waits for it. _isRunning stays false while the loop runs and returns
            // to true only after it exits.
            _canRun = true;
            _isRunning = true;
            while (_canRun)
            {
                _isRunning = false;
                var data = GetNewRawData();
                // The previous sample moves to OldData before NewData is replaced, so
                // GD_FeedbackData can take differences between consecutive reads.
                this.data.OldData = this.data.NewData;
                this.data.NewData = new StatusData<WrcTelemetry>(new GameUnitSettings()) { Raw = data, PacketTime = DateTime.Now };
                // Parsing and publishing happen only while the reader reports the game running;
                // otherwise the sample is stored and nothing is sent.
                if (IsGameRunning())
                {
                    GetDataParser(data);
                }
            }
            _isRunning = true;
        }
        public void ReadStop()
        {
            // Clearing _canRun lets the loop finish its current pass, and the wait below polls
            // every 100 ms until it has left. If ReadStart was never called, _isRunning is still
            // true and there is no wait.
            _canRun = false;
            while (!_isRunning)
            {
                Thread.Sleep(100);
            }
            // The reader is disposed only after the loop has exited, so no read is in progress
            // against it.
            Exit();
            Thread.Sleep(1000);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public void GetDataParser(WrcTelemetry wrcTelemetry)
        {
            // Each value is rounded to a whole number with en-US culture so the text does not
            // depend on the machine locale; 6543.6 RPM becomes "6544".
            pluginDateModel.Speed = GD_SpeedKmh().ToString("0", new CultureInfo("en-US"));
            pluginDateModel.RPM = GD_Rpms().ToString("0", new CultureInfo("en-US"));
            pluginDateModel.MaxRPM = GD_MaxRpm().ToString("0", new CultureInfo("en-US"));
            pluginDateModel.Gear = GD_Gear();
            MSGActionDel.SetRegionMSG(pluginDateModel);
        }
    }

}
