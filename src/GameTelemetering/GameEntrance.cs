/*
 * Starts and stops the telemetry reader for whichever game is selected, each reader built around
 * the USBConnectHelper passed in. Each reader has a static instance field and a start task (one
 * uses a dedicated thread). The start method stops any previous instance, then creates and starts
 * the new one off the caller's thread. The dispose method first waits for a pending start, then
 * stops the instance and sets it to null. GetGameToggle compares GameName with the last name it
 * saw to signal a change, and _iRacingDispose tears down a UDP listener and kills processes named
 * irsdkTest.
 */
using GameReaderCommon;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.GameLogic.AC;
using GameTelemetering.GameLogic.ACC;
using GameTelemetering.GameLogic.AS2;
using GameTelemetering.GameLogic.DirtRally1;
using GameTelemetering.GameLogic.DirtRally2;
using GameTelemetering.GameLogic.Ets2;
using GameTelemetering.GameLogic.F1.F12021;
using GameTelemetering.GameLogic.F1.F12022;
using GameTelemetering.GameLogic.F12023;
using GameTelemetering.GameLogic.ForzaHorizon5;
using GameTelemetering.GameLogic.Kartkraft;
using GameTelemetering.GameLogic.RRRE64;
using GameTelemetering.GameLogic.rF2;
using GameTelemetering.GameLogic.WRC.WRC10;
using GameTelemetering.Models;
using NLog;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameTelemetering.GameLogic.irsdk;
using CyneMex.Utils;

namespace GameTelemetering
{
    public class GameEntrance
    {
        /// <summary>
        ///游戏名称 
        /// </summary>
        public static string GameName = null;

        /// <summary>
        /// 用来发送数据的
        /// </summary>
        private static string CollectGameName = null;

        /// <summary>
        /// Reader instances stay null until their start task runs and go back to null on dispose;
        /// the start tasks, not the callers, assign them.
        /// </summary>
        internal static AssettoCorsaPacket _acs;
        internal static AssettoCorsaCompetizionePacket _acc;

        internal static F12023Packet _f12023Packet;
        internal static F12022Packet _f12022Packet;
        internal static F12021Packet _f12021Packet;

        /// <summary>
        /// Each start's task or thread. A Dispose waits until it has made and started its reader
        /// (or, for a reader whose start runs its loop, made it), so that it is not missed.
        /// </summary>
        private static Task _acsStart, _f12022Start, _f12021Start, _f12023Start, _raceroomStart, _wrcManagerStart, _irsdkStart, _rF2Start, _dirtrally2Start, _dirtrally1Start, _forzaHorizon5Start, _AS2Start, _kartkraftStart, _ets2Start;
        /// <summary>
        /// This reader runs on its own background thread; its start and dispose wait until that
        /// thread is no longer alive rather than for a task to complete.
        /// </summary>
        private static Thread _accStart;

        private static readonly NLog.ILogger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 赛道电台采集实例对象
        /// </summary>
        internal static RaceroomPacket _raceroom;

        internal static WRCManager _wrcManager;

        /// <summary>
        /// 用来udp采集的
        /// </summary>
        private static UdpClient _iRacingClient;

        private static rF2Operation _rF2Operation;

        /// <summary>
        /// Listener thread that _iRacingDispose aborts.
        /// </summary>
        private static Thread _threadIr;

        private static IrsdkPacket irsdkPacket;

        /// <summary>
        /// 用来判断是谁发送消息的对象
        /// </summary>
        private static IPEndPoint _iRacingEndPoint;

        /// <summary>
        /// 通用采集设备USB缓存
        /// </summary>
        private static USBConnectHelper _usbConnectHelper;

        /// <summary>
        /// 开关设置
        /// </summary>
        private static SwitchAll _switchAll;

        //=====dirt采集使用实例对象并发送数据方向盘=========
        /// <summary>
        /// dirt_rally 1采集udp实例
        /// </summary>
        private static DirtRallyGatDataPacket1 _dirtRallyGatDataPacket1;

        /// <summary>
        /// dirt_rally 2采集udp实例
        /// </summary>
        private static DirtRallyGatDataPacket2 _dirtRallyGatDataPacket2;

        private static ForzaHorizon5Packet _forzaHorizon5Packet;

        /// <summary>
        /// Automobilista 2 采集实例
        /// </summary>
        private static SharedMemoryOperation sharedMemoryOperation;

        private static KartkraftTelemetryPacket _kartkraftTelemetryPacket;

        private static Ets2KartkraftPacket _ets2KartkraftPacket;

        /// <summary>
        /// 获取当前游戏是否切换
        /// </summary>
        public static bool GetGameToggle()
        {
            // Returns true only for a change after a first name was recorded, or for a return to
            // null. null then "A" gives false (the first name is recorded), "A" then "B" gives
            // true, "B" then null gives true, and no change gives false. A true result updates the
            // stored name, so each change is reported once, and with several callers only the
            // first one sees it.
            if (GameName != null)
            {
                if (CollectGameName != null)
                {
                    if (!GameName.Equals(CollectGameName))
                    {
                        CollectGameName = GameName;
                        return true;
                    }
                }
                else
                {
                    CollectGameName = GameName;
                }
            }
            else
            {
                if (CollectGameName != null)
                {
                    CollectGameName = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 游戏采集启动========================================================================================================
        /// </summary>
        //=====AssettoCorsa 游戏采集使用实例对象
        public static void _getACSData(USBConnectHelper helper, double acWheelSlip)
        {
            // Goes on when there is no start task (?. yields null, and null != false holds) or the
            // last one has completed. IsCompleted is also true for a faulted task, so a failed
            // start does not block here.
            SpinWait.SpinUntil(() => _acsStart?.IsCompleted != false);
            // The previous reader is stopped before its field is replaced, so it is not left
            // running with nothing referring to it.
            if (_acs != null)
            {
                _acsDispose();
            }
            // The reader is built inside the task, so _acs keeps its old value until the task
            // runs; any dispose in between waits on _acsStart.
            _acsStart = Task.Run(() =>
            {
                _acs = new AssettoCorsaPacket(helper, acWheelSlip);
                _acs.StartGet();
            });
        }

        /// <summary>
        /// 游戏由Assetto Corsa切换到其他所使用的销废实例====================
        /// </summary>
        public static void _acsDispose()
        {
            // Waiting first means a reader still being built by the start task is stopped here,
            // instead of appearing after _acs was checked.
            SpinWait.SpinUntil(() => _acsStart?.IsCompleted != false);
            if (_acs != null)
            {
                _acs.StopGet();
                _acs = null;
            }
        }

        /// <summary>
        /// 游戏采集启动========================================================================================================
        /// </summary>
        //======ACC游戏采集使用实例对象
        public static void _getACCData(USBConnectHelper helper)
        {
            // IsAlive != true holds when no thread has been made yet or the previous one has
            // ended.
            SpinWait.SpinUntil(() => _accStart?.IsAlive != true);
            if (_acc != null)
            {
                _accDispose();
            }
            // A background thread, so it does not keep the process alive; the name makes it easy
            // to find in a debugger.
            _accStart = new Thread(() =>
            {
                _log.Trace("===================AC2-Win64-Shipping 程序启动=================");
                _acc = new AssettoCorsaCompetizionePacket(helper);
                _acc.StartGet();
            })
            { IsBackground = true, Name = "ACC" };
            _accStart.Start();
        }

        /// <summary>
        /// 游戏由ACC切换到其他所使用的销废实例====================
        /// </summary>
        public static void _accDispose()
        {
            SpinWait.SpinUntil(() => _accStart?.IsAlive != true);
            if (_acc != null)
            {
                _acc.StopGet();
                _acc = null;
            }
        }

        //======F1_22游戏采集使用实例对象
        public static void _getF12022Data(USBConnectHelper helper)
        {
            // Called unconditionally because the dispose does its own wait and null check.
            _f12022DataDispose();
            _f12022Start = Task.Run(() =>
            {
                _log.Trace("===================F1_22 程序启动=================");
                // OpenUdp runs on the pool thread, and the task completes when OpenUdp returns,
                // which is what the dispose waits for.
                _f12022Packet = new F12022Packet(helper);
                _f12022Packet.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由F1_22切换到其他所使用的销废实例====================
        /// </summary>
        public static void _f12022DataDispose()
        {
            // Same wait as the other disposes: go on when there is no start task or the last one
            // has finished.
            SpinWait.SpinUntil(() => _f12022Start?.IsCompleted != false);
            if (_f12022Packet != null)
            {
                _f12022Packet.CloseUdp();
                _f12022Packet = null;
            }
        }

        //======F1_2021游戏采集使用实例对象
        public static void _getF12021Data(USBConnectHelper helper)
        {
            _f12021DataDispose();
            _f12021Start = Task.Run(() =>
            {
                _log.Trace("===================F1_2021 程序启动=================");
                _f12021Packet = new F12021Packet(helper);
                _f12021Packet.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由F1_2021切换到其他所使用的销废实例====================
        /// </summary>
        public static void _f12021DataDispose()
        {
            SpinWait.SpinUntil(() => _f12021Start?.IsCompleted != false);
            if (_f12021Packet != null)
            {
                _f12021Packet.CloseUdp();
                _f12021Packet = null;
            }
        }

        //======F1_23游戏采集使用实例对象
        public static void _getF12023Data(USBConnectHelper helper)
        {
            // Same steps as _getF12022Data, with F12023Packet.
            _f12023DataDispose();
            _f12023Start = Task.Run(() =>
            {
                _log.Trace("===================F1_23 程序启动=================");
                _f12023Packet = new F12023Packet(helper);
                _f12023Packet.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由F1_23切换到其他所使用的销废实例====================
        /// </summary>
        public static void _f12023DataDispose()
        {
            SpinWait.SpinUntil(() => _f12023Start?.IsCompleted != false);
            if (_f12023Packet != null)
            {
                _f12023Packet.CloseUdp();
                _f12023Packet = null;
            }
        }

        //======_raceroom游戏采集使用实例对象
        public static void _startListenRM(USBConnectHelper helper)
        {
            // Unlike most readers, this wait also ends once _raceroom exists, because for this
            // reader the start task need not finish (see the note on the start fields). Waiting
            // for completion alone could spin until the previous reader stops.
            SpinWait.SpinUntil(() => _raceroom != null || _raceroomStart?.IsCompleted != false);
            if (_raceroom != null)
            {
                _raceroomDispose();
            }
            _raceroomStart = Task.Run(() =>
            {
                _log.Trace("===================RRRE64 程序启动=================");
                _raceroom = new RaceroomPacket(helper);
                _raceroom.ReadStart();
            });
        }

        /// <summary>
        /// 游戏由r3e游无法切换到其他所使用的销废实例====================
        /// </summary>
        public static void _raceroomDispose()
        {
            // The same two-way wait, so a start that has created _raceroom but is still inside
            // ReadStart can be stopped.
            SpinWait.SpinUntil(() => _raceroom != null || _raceroomStart?.IsCompleted != false);
            if (_raceroom != null)
            {
                _raceroom.ReadStop();
                _raceroom = null;
                // The task is dropped along with the instance. With _raceroom null, the next wait
                // would otherwise spin on a task that may still be running; a null task lets it
                // pass at once.
                _raceroomStart = null;
            }
        }

        //======WRC10(WRC Kylotonn)游戏采集使用实例对象
        public static void _startListenWRC10(USBConnectHelper helper)
        {
            // Same pattern as _startListenRM; the previous manager is stopped through
            // _raceroomDisposeWRC.
            SpinWait.SpinUntil(() => _wrcManager != null || _wrcManagerStart?.IsCompleted != false);
            if (_wrcManager != null)
            {
                _raceroomDisposeWRC();
            }
            _wrcManagerStart = Task.Run(() =>
            {
                _log.Trace("===================WRC10程序启动=================");
                _wrcManager = new WRCManager(helper);
                _wrcManager.ReadStart();
            });
        }

        /// <summary>
        /// 游戏由WRC10(WRC Kylotonn)无法切换到其他所使用的销废实例====================
        /// </summary>
        public static void _raceroomDisposeWRC()
        {
            SpinWait.SpinUntil(() => _wrcManager != null || _wrcManagerStart?.IsCompleted != false);
            if (_wrcManager != null)
            {
                _wrcManager.ReadStop();
                _wrcManager = null;
                // Cleared for the same reason as _raceroomStart in _raceroomDispose.
                _wrcManagerStart = null;
            }
        }

        /// <summary>
        /// irsdk
        /// </summary>
        /// <param name="helper"></param>
        public static void _getIRacingData(USBConnectHelper helper)
        {
            _log.Trace("=====================iracing游戏启动=====================");
            // Kept for the UDP listener, which is the only reader of _usbConnectHelper.
            _usbConnectHelper = helper;
            // irsdkPacket is replaced with the same wait, stop and restart steps as the other
            // task-based readers.
            SpinWait.SpinUntil(() => _irsdkStart?.IsCompleted != false);
            if (irsdkPacket != null)
            {
                _IriracingdkDispose();
            }
            _irsdkStart = Task.Run(() =>
            {
                irsdkPacket = new IrsdkPacket(helper);
                irsdkPacket.StartGet();
            });
        }

        /// <summary>
        /// 游戏由iracing切换到其他所使用的销废实例====================
        /// </summary>
        public static void _IriracingdkDispose()
        {
            SpinWait.SpinUntil(() => _irsdkStart?.IsCompleted != false);
            if (irsdkPacket != null)
            {
                irsdkPacket.StopGet();
                irsdkPacket = null;
            }
        }

        /// <summary>
        /// 监听Udp消息
        /// </summary>
        private static void _listenCommonMsg(object obj)
        {
            // Each datagram is read as ASCII: "true" or "false" switches the helper's ABS output
            // on or off, anything else is only logged, and an empty one is logged as an error. The
            // loop has no exit and swallows every exception before trying again, so the thread
            // ends only when _iRacingDispose aborts it.
            while (true)
            {
                try
                {
                    // The endpoint is reset on every pass; Receive overwrites it with the sender's
                    // address.
                    _iRacingEndPoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 0);
                    var receiveData = _iRacingClient.Receive(ref _iRacingEndPoint);
                    if (receiveData.Length != 0)
                    {
                        var receiveMsg = Encoding.ASCII.GetString(receiveData);
                        _log.Trace("==============================_iRacingClient.Receive：" + receiveMsg + "================================");
                        if ("true".Equals(receiveMsg))
                        {
                            _usbConnectHelper.SendDataByType("ABS", true);
                        }
                        else if ("false".Equals(receiveMsg))
                        {
                            _usbConnectHelper.SendDataByType("ABS", false);
                        }
                    }
                    else
                    {
                        _log.Error("_iRacingClient.Receive接收到空消息");
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 游戏由iracing切换到其他所使用的销废实例====================
        /// </summary>
        public static void _iRacingDispose()
        {
            _log.Trace("关闭irsdkTest进程和UDP监听");
            // Closing the client first makes a Receive blocked in the listener throw, and the
            // listener swallows that before the thread is aborted.
            if (_iRacingClient != null)
            {
                _iRacingClient.Close();
                _iRacingClient.Dispose();
                _iRacingClient = null;
            }

            if (_threadIr != null)
            {
                // Thread.Abort raises ThreadAbortException in the listener; its catch cannot keep
                // it running, because the runtime raises that exception again at the end of the
                // catch.
                _threadIr.Abort();
                _threadIr = null;
            }

            // Every running process whose name is exactly irsdkTest is killed; ProcessName carries
            // no file extension.
            var myProclist = Process.GetProcesses();
            foreach (var item in myProclist)
            {
                if ("irsdkTest".Equals(item.ProcessName))
                {
                    item.Kill();
                    _log.Trace("===================sdk关闭=================");
                }
            }
        }

        //======rF2游戏采集使用实例对象
        public static void _getRf2Data(USBConnectHelper helper)
        {
            // Same wait, stop and restart steps as _getACSData, for the rF2 reader.
            SpinWait.SpinUntil(() => _rF2Start?.IsCompleted != false);
            if (_rF2Operation != null)
            {
                _rF2OperationDispose();
            }
            _rF2Start = Task.Run(() =>
            {
                _rF2Operation = new rF2Operation(helper);
                _rF2Operation.ReadStart();
            });
        }

        /// <summary>
        /// 游戏由rF2切换到其他所使用的销废实例====================
        /// </summary>
        public static void _rF2OperationDispose()
        {
            SpinWait.SpinUntil(() => _rF2Start?.IsCompleted != false);
            if (_rF2Operation != null)
            {
                _rF2Operation.StopGet();
                _rF2Operation = null;
            }
        }

        //======dirtrally2游戏采集使用实例对象
        public static void _getDirtrally2(USBConnectHelper helper)
        {
            // Dispose is called first and does the waiting; the new reader opens its UDP socket
            // inside the task.
            _dirtrally2Dispose();
            _dirtrally2Start = Task.Run(() =>
            {
                _log.Trace("===================尘埃2 程序启动=================");
                _dirtRallyGatDataPacket2 = new DirtRallyGatDataPacket2(helper);
                _dirtRallyGatDataPacket2.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由dirtrally2切换到其他所使用的销废实例====================
        /// </summary>
        public static void _dirtrally2Dispose()
        {
            // After this returns, no start is pending and _dirtRallyGatDataPacket2 is null, so the
            // start method can assign a fresh task.
            SpinWait.SpinUntil(() => _dirtrally2Start?.IsCompleted != false);
            if (_dirtRallyGatDataPacket2 != null)
            {
                _dirtRallyGatDataPacket2.CloseUdp();
                _dirtRallyGatDataPacket2 = null;
            }
        }

        //======dirtrally1游戏采集使用实例对象
        public static void _getDirtrally1(USBConnectHelper helper)
        {
            // Same steps as _getDirtrally2, with the first reader's packet class.
            _dirtrally1Dispose();
            _dirtrally1Start = Task.Run(() =>
            {
                _log.Trace("===================尘埃1 程序启动=================");
                _dirtRallyGatDataPacket1 = new DirtRallyGatDataPacket1(helper);
                _dirtRallyGatDataPacket1.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由dirtrally1切换到其他所使用的销废实例====================
        /// </summary>
        public static void _dirtrally1Dispose()
        {
            SpinWait.SpinUntil(() => _dirtrally1Start?.IsCompleted != false);
            if (_dirtRallyGatDataPacket1 != null)
            {
                _dirtRallyGatDataPacket1.CloseUdp();
                _dirtRallyGatDataPacket1 = null;
            }
        }

        //======forzahorizon5游戏采集使用实例对象
        public static void _getForzaHorizon5(USBConnectHelper helper)
        {
            // Same steps as the other UDP readers: dispose, then build and open on the pool.
            _forzaHorizon5Dispose();
            _forzaHorizon5Start = Task.Run(() =>
            {
                _log.Trace("===================地平线5 程序启动=================");
                _forzaHorizon5Packet = new ForzaHorizon5Packet(helper);
                _forzaHorizon5Packet.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由forzahorizon5切换到其他所使用的销废实例====================
        /// </summary>
        public static void _forzaHorizon5Dispose()
        {
            SpinWait.SpinUntil(() => _forzaHorizon5Start?.IsCompleted != false);
            if (_forzaHorizon5Packet != null)
            {
                _forzaHorizon5Packet.CloseUdp();
                _forzaHorizon5Packet = null;
            }
        }

        //======ams2游戏采集使用实例对象
        public static void _startListenAS2(USBConnectHelper helper)
        {
            // The instance is checked after the wait, so no dispose is made when nothing is
            // running.
            SpinWait.SpinUntil(() => _AS2Start?.IsCompleted != false);
            if (sharedMemoryOperation != null)
            {
                _AS2Dispose();
            }
            _AS2Start = Task.Run(() =>
            {
                _log.Trace("===================AMS2AVX.exe 程序启动=================");
                sharedMemoryOperation = new SharedMemoryOperation(helper);
                sharedMemoryOperation.ReadStart();
            });
        }

        /// <summary>
        /// 游戏由ams2切换到其他所使用的销废实例====================
        /// </summary>
        public static void _AS2Dispose()
        {
            // A start still inside ReadStart keeps this wait spinning until its task completes.
            SpinWait.SpinUntil(() => _AS2Start?.IsCompleted != false);
            if (sharedMemoryOperation != null)
            {
                sharedMemoryOperation.ReadStop();
                sharedMemoryOperation = null;
            }
        }

        //======kartkraft游戏采集使用实例对象
        public static void _getKartkraft(USBConnectHelper helper)
        {
            // Same steps as the other UDP readers.
            _kartkraftDispose();
            _kartkraftStart = Task.Run(() =>
            {
                _log.Trace("===================Kartkraft 程序启动=================");
                _kartkraftTelemetryPacket = new KartkraftTelemetryPacket(helper);
                _kartkraftTelemetryPacket.OpenUdp();
            });
        }

        /// <summary>
        /// 游戏由Kartkraft切换到其他所使用的销废实例====================
        /// </summary>
        public static void _kartkraftDispose()
        {
            SpinWait.SpinUntil(() => _kartkraftStart?.IsCompleted != false);
            if (_kartkraftTelemetryPacket != null)
            {
                _kartkraftTelemetryPacket.CloseUdp();
                _kartkraftTelemetryPacket = null;
            }
        }

        //ETS2/ATS游戏采集使用实例对象
        public static void _getEts2(USBConnectHelper helper)
        {
            // Unlike the other ReadStart-based readers here, the dispose is called
            // unconditionally, and it does its own wait and null check.
            _getEts2Dispose();
            _ets2Start = Task.Run(() =>
            {
                _log.Trace("===================ETS2 程序启动=================");
                _ets2KartkraftPacket = new Ets2KartkraftPacket(helper);
                _ets2KartkraftPacket.ReadStart();
            });
        }

        /// <summary>
        /// 游戏由ETS2切换到其他所使用的销废实例====================
        /// </summary>
        public static void _getEts2Dispose()
        {
            // As in _raceroomDispose, the wait ends once the instance exists or the start task is
            // gone or finished.
            SpinWait.SpinUntil(() => _ets2KartkraftPacket != null || _ets2Start?.IsCompleted != false);
            if (_ets2KartkraftPacket != null)
            {
                _ets2KartkraftPacket.ReadStop();
                _ets2KartkraftPacket = null;
                // Dropping the task lets the next wait pass at once, even while the stopped
                // reader's task may still be finishing.
                _ets2Start = null;
            }
        }
    }
}
