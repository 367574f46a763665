using System;

namespace GameTelemetering.GameLogic.F1.F12022
{
    /// <summary>
    /// Per-car motion record of the 2022 format, read with BitConverter in the machine's byte
    /// order.
    /// </summary>
    struct F12022CarMotionData
    {
        public float m_worldPositionX;
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        /// <summary>
        /// Direction components are read as raw signed 16-bit values, with no scaling applied
        /// here.
        /// </summary>
        public short m_worldForwardDirX;
        public short m_worldForwardDirY;
        public short m_worldForwardDirZ;
        public short m_worldRightDirX;
        public short m_worldRightDirY;
        public short m_worldRightDirZ;
        public float m_gForceLateral;
        public float m_gForceLongitudinal;
        public float m_gForceVertical;
        public float m_yaw;
        public float m_pitch;
        public float m_roll;

        /// <summary>
        /// Reads 60 bytes from startIndex: six floats, six 16-bit direction values, then six
        /// floats. The offsets must match this layout exactly. BitConverter throws if fewer bytes
        /// remain than a field needs.
        /// </summary>
        public static F12022CarMotionData FromByteArray(byte[] data, int startIndex)
        {
            var dataP = new F12022CarMotionData();

            dataP.m_worldPositionX = BitConverter.ToSingle(data, startIndex);
            dataP.m_worldPositionY = BitConverter.ToSingle(data, startIndex + 4);
            dataP.m_worldPositionZ = BitConverter.ToSingle(data, startIndex + 8);

            dataP.m_worldVelocityX = BitConverter.ToSingle(data, startIndex + 12);
            dataP.m_worldVelocityY = BitConverter.ToSingle(data, startIndex + 16);
            dataP.m_worldVelocityZ = BitConverter.ToSingle(data, startIndex + 20);

            dataP.m_worldForwardDirX = BitConverter.ToInt16(data, startIndex + 24);
            dataP.m_worldForwardDirY = BitConverter.ToInt16(data, startIndex + 26);
            dataP.m_worldForwardDirZ = BitConverter.ToInt16(data, startIndex + 28);

            dataP.m_worldRightDirX = BitConverter.ToInt16(data, startIndex + 30);
            dataP.m_worldRightDirY = BitConverter.ToInt16(data, startIndex + 32);
            dataP.m_worldRightDirZ = BitConverter.ToInt16(data, startIndex + 34);
            dataP.m_gForceLateral = BitConverter.ToSingle(data, startIndex + 36);
            dataP.m_gForceLongitudinal = BitConverter.ToSingle(data, startIndex + 40);
            dataP.m_gForceVertical = BitConverter.ToSingle(data, startIndex + 44);
            dataP.m_yaw = BitConverter.ToSingle(data, startIndex + 48);
            dataP.m_pitch = BitConverter.ToSingle(data, startIndex + 52);
            dataP.m_roll = BitConverter.ToSingle(data, startIndex + 56);
            return dataP;
        }
    }
}
