/*
 * Listens for WRC 23 UDP telemetry on two sockets, one bound to the configured port and one to the
 * port above it. Each socket has its own background thread that keeps retrying the bind and then
 * blocks in Receive. A datagram's four-character header code decides how it is decoded into the
 * shared WRC23TelemetryContainer. Each recognised packet refreshes LastDataReceived, and IsRunning
 * and IsPaused are derived from that time. ReadStart launches the threads, and Dispose, also
 * hooked to application exit, stops them and closes both sockets.
 */
using GameReaderCommon;
using GameTelemetering.Config;
using GameTelemetering.GameLogic.WRC.WRC10;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace GameTelemetering.GameLogic.WRC.WRC23
{
    public class WRC23TelemetryReader : IDisposable
    {
        private Thread updatesCaptureThread;
        private Thread eventsCaptureThread;
        private UdpClient udpSocketUpdates = null;
        private UdpClient udpSocketEvents = null;
        /// <summary>
        /// Dispose sets this and nothing clears it. Both receive loops and InitUdp check it, so
        /// once disposed no socket is reopened.
        /// </summary>
        private bool disposedValue; // 要检测冗余调用

        public int port;
        /// <summary>
        /// Both flags come from the age of the last recognised packet: under 5 s counts as running
        /// and over 500 ms as paused, so a 2 s gap makes both true. Before any packet
        /// LastDataReceived is DateTime.MinValue, so IsRunning is false and IsPaused true.
        /// </summary>
        public bool IsRunning => (DateTime.UtcNow - LastDataReceived).TotalMilliseconds < 5000;
        public bool IsPaused => (DateTime.UtcNow - LastDataReceived).TotalMilliseconds > 500;
        private WRC23TelemetryContainer latestData = new WRC23TelemetryContainer();
        private IPEndPoint senderIP = new IPEndPoint(IPAddress.Any, 0);
        private static UDPChecker checker = new UDPChecker();
        public WRC23TelemetryReader(int _port = 20777)
        {
            try
            {
                // The port ends up equal to PublicPortNumberWRC2023 in either branch; the events
                // socket uses the next port up.
                if (PublicStaticModel.PublicPortNumberWRC2023 != 20777)
                {
                    port = PublicStaticModel.PublicPortNumberWRC2023;
                }
                else
                {
                    port = 20777;
                }
                // If a port is taken, InitUdp returns null and the socket stays unset; the receive
                // threads then retry the bind on every pass.
                udpSocketUpdates = InitUdp(disposedValue, udpSocketUpdates, port);
                udpSocketEvents = InitUdp(disposedValue, udpSocketEvents, port + 1);

                // Disposes the reader when the WinForms application exits; Dispose removes this
                // handler again.
                Application.ApplicationExit += Application_ApplicationExit;
            }
            catch
            {
                //port占用，捕获错误
            }
        }
        public void ReadStart()
        {
            // Exceptions from starting the threads are swallowed, so a failed start leaves
            // IsRunning false and does not throw.
            try
            {
                StartListening();
            }
            catch (Exception)
            {
            }
        }

        public void ReadStop()
        {
            // Dispose sets disposedValue before returning, so the wait below ends on its first
            // check, and the forced collections run after both sockets are closed.
            Dispose();
            while (!disposedValue)
            {
                Thread.Sleep(100);
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private static UdpClient InitUdp(bool disposedValue, UdpClient udpSocket, int port)
        {
            try
            {
                // A socket is created only when none exists yet, the reader is not disposed and
                // UDPChecker does not report the port busy; otherwise the existing socket or null
                // comes back unchanged. disposedValue arrives as a copy taken at the call.
                if (udpSocket == null && disposedValue == false && checker.IsBusy(port) == false)
                {
                    udpSocket = new UdpClient();
                    // Address reuse must be set before Bind to take effect, so other sockets can
                    // bind the same port.
                    udpSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udpSocket.ExclusiveAddressUse = false;
                    IPEndPoint udpEndpoint = new IPEndPoint(IPAddress.Any, port);
                    udpSocket.Client.Bind(udpEndpoint);
                }
            }
            catch
            {
                //wait next time
                udpSocket = null;
            }
            return udpSocket;
        }

        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        public WRC23TelemetryContainer LatestData { get => latestData; set => latestData = value; }
        public DateTime LastDataReceived { get; private set; }

        private void Receive(UdpClient udpSocket)
        {
            IPEndPoint udpEndpoint = new IPEndPoint(IPAddress.Any, 0);
            if (udpSocket != null)// 解决关闭软件时，Update()方法报错问题
            {
                try
                {
                    // A ReceiveTimeout of 0 means no limit, so this thread waits in Receive until
                    // a datagram arrives or Dispose closes the socket.
                    udpSocket.Client.ReceiveTimeout = 0;
                    byte[] bytes = udpSocket.Receive(ref udpEndpoint);
                    // Only the header is decoded first, and its four-character code picks which
                    // full layout the same bytes are read as. Unrecognised codes fall through
                    // without touching latestData or LastDataReceived.
                    var header = PacketUtilities.ConvertToPacket<WRC23Header>(bytes);
                    switch (header.Get4CC()) // packet type: see https://forums.codemasters.com/topic/50942-dirt-rally-20-udp-specification
                    {
                        case "SESS": // Session start
                            // A session start replaces the whole container, so the previous
                            // session's update, end, pause and resume fields are dropped.
                            WRC23SessionStart ss = PacketUtilities.ConvertToPacket<WRC23SessionStart>(bytes);

                            latestData = new WRC23TelemetryContainer
                            {
                                SessionStart = ss
                            };

                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;

                            LastDataReceived = DateTime.UtcNow;
                            break;

                        case "SESU": // Session update
                            // Update packets are decoded only when the datagram length equals the
                            // struct size exactly; any other length is ignored and does not
                            // refresh LastDataReceived.
                            if (Marshal.SizeOf<WRC23SessionUpdate>() == bytes.Length)
                            {
                                latestData.TimeAtSessionEnd = 0; // There is no need to capture the SESEnd time when receiving SESUpdate. Complete race (SESF) will have the final time.
                                latestData.LastSessionState = SessionState.Running;
                                latestData.LastSessionStateChangedAt = DateTime.UtcNow;

                                WRC23SessionUpdate update = PacketUtilities.ConvertToPacket<WRC23SessionUpdate>(bytes);

                                latestData.SessionUpdate = update;
                                // Orientation, local velocity and local acceleration are computed
                                // once here and stored alongside the raw update.
                                latestData.SessionUpdateYawPitchRoll = update.GetYawPitchRoll();
                                latestData.SessionUpdateLocalVelocity = update.GetLocalVelocity();
                                latestData.SessionUpdateLocalAcceleration = update.GetLocalAcceleration();

                                LastDataReceived = DateTime.UtcNow;
                            }
                            break;

                        case "SESE": // Session End (retire or complete stage - but will still record time on complete stage)
                            WRC23SessionEvent sEnd = PacketUtilities.ConvertToPacket<WRC23SessionEvent>(bytes);

                            // The stage time from the end packet is kept until a later update,
                            // pause or resume packet resets it to 0.
                            latestData.TimeAtSessionEnd = sEnd.stage_current_time;
                            latestData.SessionEnd = sEnd;

                            LastDataReceived = DateTime.UtcNow;
                            break;

                        case "SESP": // Session Pause
                            latestData.TimeAtSessionEnd = 0;
                            WRC23SessionEvent sPause = PacketUtilities.ConvertToPacket<WRC23SessionEvent>(bytes);

                            latestData.SessionPause = sPause;
                            latestData.LastSessionState = SessionState.Paused;
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;

                            LastDataReceived = DateTime.UtcNow;
                            break;

                        case "SESR": // Session Resume
                            latestData.TimeAtSessionEnd = 0;
                            WRC23SessionEvent sResume = PacketUtilities.ConvertToPacket<WRC23SessionEvent>(bytes);

                            latestData.SessionResume = sResume;
                            latestData.LastSessionState = SessionState.Running;
                            latestData.LastSessionStateChangedAt = DateTime.UtcNow;

                            LastDataReceived = DateTime.UtcNow;
                            break;
                    }
                }
                catch (ObjectDisposedException)// 解决软件退出的时候因为后台线程关不掉，调用出错的问题
                {
                }
                catch (ThreadAbortException)     // 解决软件退出的时后台关不掉的问题
                {
                    // Rethrown so that an abort from Dispose ends the thread and is not handled
                    // like other errors.
                    throw;
                }
                catch (Exception)
                {
                    // Any other exception pauses this thread for a second before its loop tries
                    // again.
                    Thread.Sleep(1000);
                }
            }
            else
            {
                // With no bound socket the thread waits a second, and then its loop calls InitUdp
                // again to retry the bind.
                Thread.Sleep(1000);
            }
        }
        private void FetchUpdatesData()
        {
            // Each pass re-runs InitUdp, which does nothing while the socket exists, so a port
            // that was busy at construction gets bound once it frees up.
            while (!disposedValue)
            {
                udpSocketUpdates = InitUdp(disposedValue, udpSocketUpdates, port);
                Receive(udpSocketUpdates);
            }
        }
        private void FetchEventsData()
        {
            while (!disposedValue)
            {
                udpSocketEvents = InitUdp(disposedValue, udpSocketEvents, port + 1);
                Receive(udpSocketEvents);
            }
        }
        private void StartListening()
        {
            // Each thread is created only once, so repeated ReadStart calls start no duplicates,
            // and as background threads they do not keep the process alive.
            if (updatesCaptureThread == null)
            {
                updatesCaptureThread = new Thread(FetchUpdatesData);
                updatesCaptureThread.IsBackground = true;
                updatesCaptureThread.Start();
            }
            if (eventsCaptureThread != null)
                return;
            eventsCaptureThread = new Thread(FetchEventsData);
            eventsCaptureThread.IsBackground = true;
            eventsCaptureThread.Start();
        }
        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Setting the flag first makes both receive loops stop at their next check and
                // keeps InitUdp from reopening sockets.
                disposedValue = true;
                Application.ApplicationExit -= Application_ApplicationExit;
                if (disposing)
                {
                    try
                    {
                        // Abort errors are swallowed; if ReadStart was never called the threads
                        // are null, and that exception is ignored too.
                        updatesCaptureThread.Abort();

                        eventsCaptureThread.Abort();
                    }
                    catch (Exception)
                    {
                    }
                    updatesCaptureThread = null;
                    eventsCaptureThread = null;
                    try
                    {
                        // Closing the sockets ends any Receive blocked on them; the exception this
                        // raises is caught in Receive, and then the loop sees disposedValue and
                        // ends.
                        udpSocketEvents?.Close();
                        udpSocketEvents?.Dispose();
                        udpSocketEvents = null;
                    }
                    catch
                    {
                    }
                    try
                    {
                        udpSocketUpdates?.Close();
                        udpSocketUpdates?.Dispose();
                        udpSocketUpdates = null;
                    }
                    catch
                    {
                    }
                }
            }
            // Set again outside the check, so the flag is true after any call whatever the
            // disposing argument.
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }


        #endregion
    }
}
