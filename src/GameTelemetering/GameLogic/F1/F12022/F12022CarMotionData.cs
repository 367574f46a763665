/*
 * Holds one car's motion sample and decodes it from a byte buffer at a caller-given offset.
 * FromByteArray reads the fields back to back with no gaps: six floats, six 16-bit shorts, then
 * six more floats, 60 bytes in all. BitConverter reads them in the machine's byte order.
 */
using System;

namespace GameTelemetering.GameLogic.F1.F12022
{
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
        /// Needs at least startIndex + 60 bytes in data, or BitConverter throws. For example, with
        /// startIndex 100, m_roll is read from bytes 156 to 159. A fresh struct is returned each
        /// time, so nothing from an earlier call carries over.
        /// </summary>
        public static F12022CarMotionData FromByteArray(byte[] data, int startIndex)
        {
            var motionData = new F12022CarMotionData();

            motionData.m_worldPositionX = BitConverter.ToSingle(data, startIndex);
            motionData.m_worldPositionY = BitConverter.ToSingle(data, startIndex + 4);
            motionData.m_worldPositionZ = BitConverter.ToSingle(data, startIndex + 8);

            motionData.m_worldVelocityX = BitConverter.ToSingle(data, startIndex + 12);
            motionData.m_worldVelocityY = BitConverter.ToSingle(data, startIndex + 16);
            motionData.m_worldVelocityZ = BitConverter.ToSingle(data, startIndex + 20);

            // Each short advances the offset by 2. The forward vector takes +24..+29 and the right
            // vector +30..+35, which is why the g-force floats start at +36.
            motionData.m_worldForwardDirX = BitConverter.ToInt16(data, startIndex + 24);
            motionData.m_worldForwardDirY = BitConverter.ToInt16(data, startIndex + 26);
            motionData.m_worldForwardDirZ = BitConverter.ToInt16(data, startIndex + 28);

            motionData.m_worldRightDirX = BitConverter.ToInt16(data, startIndex + 30);
            motionData.m_worldRightDirY = BitConverter.ToInt16(data, startIndex + 32);
            motionData.m_worldRightDirZ = BitConverter.ToInt16(data, startIndex + 34);
            motionData.m_gForceLateral = BitConverter.ToSingle(data, startIndex + 36);
            motionData.m_gForceLongitudinal = BitConverter.ToSingle(data, startIndex + 40);
            motionData.m_gForceVertical = BitConverter.ToSingle(data, startIndex + 44);
            motionData.m_yaw = BitConverter.ToSingle(data, startIndex + 48);
            motionData.m_pitch = BitConverter.ToSingle(data, startIndex + 52);
            motionData.m_roll = BitConverter.ToSingle(data, startIndex + 56);
            return motionData;
        }
    }
}
