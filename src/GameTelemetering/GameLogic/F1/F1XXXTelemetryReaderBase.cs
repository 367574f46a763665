/*
 * Gives F1 telemetry readers a shared base. It holds a container of the latest decoded packets,
 * which is created by reflection and can be replaced whole. It keeps a stamped button status, and
 * it has a helper that wraps a typed event payload in a generic EventData record. Derived readers
 * fill LatestData from datagrams and call ConvertEventData for event packets whose payload type
 * they know.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;

using GameReaderCommon;

using GameTelemetering.GameLogic.F1.F12019.Packets;

namespace GameTelemetering.GameLogic.F1
{
    public class EventData
    {
        public string m_eventStringCode;
    }
    public class EventData<TPacketHeader> : EventData
    {
        public TPacketHeader Header;
    }
    public class EventData<T, TPacketHeader> : EventData<TPacketHeader>
    {
        public T Data;
    }

    public class F1XXXTelemetryReaderBase<TTelemetryContainer, TPacketHeader> where TTelemetryContainer : ICMF1XXXTelemetryContainer
    {
        /// <summary>
        /// Skips the marshalled size of TPacketHeader plus four more bytes and parses T from the
        /// rest. Only Data is set on the result, so the caller must fill m_eventStringCode and
        /// Header itself.
        /// </summary>
        protected static EventData<TPacketHeader> ConvertEventData<T>(byte[] receiveBytes)
        {
            return new EventData<T, TPacketHeader>() { Data = PacketUtilities.ConvertToPacket<T>(receiveBytes.Skip(Marshal.SizeOf(typeof(TPacketHeader)) + 4).ToArray()) };
        }

        /// <summary>
        /// Activator.CreateInstance needs TTelemetryContainer to have a public parameterless
        /// constructor, or construction fails.
        /// </summary>
        public TTelemetryContainer LatestData { get; set; } = (TTelemetryContainer)Activator.CreateInstance(typeof(TTelemetryContainer));

        protected UDPFordarder forwarder = new UDPFordarder();

        #region Data etc

        /// <summary>
        /// Replaces the container with a new object instead of clearing it. Anyone holding a
        /// reference to the old container keeps seeing the old packets.
        /// </summary>
        protected void ResetLatestData()
        {
            LatestData = (TTelemetryContainer)Activator.CreateInstance(typeof(TTelemetryContainer));
        }


        private uint LastButtonStatus { get; set; }

        public DateTime LastDataReceived { get; protected set; }
        private DateTime LastButtonStatusReceived { get; set; }

        protected void SetLastButtonStatus(uint buttonStatus)
        {
            this.LastButtonStatus = buttonStatus;
            this.LastButtonStatusReceived = DateTime.Now;
        }
        #endregion
    }
}
