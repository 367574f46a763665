/*
 * Reads the fixed 24-byte packet header out of a raw byte buffer into a plain struct. Each field
 * is taken from a fixed offset with BitConverter, which decodes in the machine's byte order.
 */
using System;

namespace GameTelemetering.GameLogic.F1.F12022
{
    /// <summary>
    /// 2022 格式的 24 字节包头
    /// </summary>
    struct F12022PacketHeader
    {
        public ushort packetFormat;
        public byte gameMajorVersion;
        public byte gameMinorVersion;
        public byte packetVersion;
        public byte packetId;
        public ulong sessionUID;
        public float sessionTime;
        public uint frameIdentifier;
        public byte playerCarIndex;
        public byte secondaryPlayerCarIndex;

        /// <summary>
        /// The buffer must hold at least 24 bytes from index 0, or the reads throw. The offsets are
        /// 0–1, then single bytes 2–5, then 6–13, 14–17 and 18–21, and finally single bytes 22 and
        /// 23.
        /// </summary>
        public static F12022PacketHeader FromByteArray(byte[] data)
        {
            return new F12022PacketHeader
            {
                packetFormat = BitConverter.ToUInt16(data, 0),
                gameMajorVersion = data[2],
                gameMinorVersion = data[3],
                packetVersion = data[4],
                packetId = data[5],
                sessionUID = BitConverter.ToUInt64(data, 6),
                sessionTime = BitConverter.ToSingle(data, 14),
                frameIdentifier = BitConverter.ToUInt32(data, 18),
                playerCarIndex = data[22],
                secondaryPlayerCarIndex = data[23],
            };
        }
    }
}
