/*
 * Reads Kartkraft telemetry frames in place from a FlatBuffers ByteBuffer without copying them.
 * Frame finds the root table, and its Motion and Dash properties each wrap a sub-table that shares
 * the same buffer. Every accessor looks up its field in the table's vtable and returns 0 or null
 * when the field is absent, instead of failing. A field in slot n sits at vtable offset 4 + 2n,
 * which is the rule the Float and Byte helpers apply.
 */
using Google.FlatBuffers;

namespace GameTelemetering.GameLogic.Kartkraft
{
    /// <summary>
    /// Kartkraft 遥测帧（FlatBuffers，标识 "KKFB"）的读取访问器，字段槽位按游戏发布的 Frame 结构：
    /// Frame { timestamp, motion, dash }
    /// </summary>
    public struct Frame
    {
        private Table __p;

        /// <summary>
        /// Compares the 4-byte file identifier stored in the buffer with "KKFB"; call it before
        /// GetRootAsFrame to reject other data.
        /// </summary>
        public static bool FrameBufferHasIdentifier(ByteBuffer bb) => Table.__has_identifier(bb, "KKFB");

        /// <summary>
        /// The buffer starts with a 32-bit offset to the root table, relative to its own position,
        /// so the table lies at Position plus that value.
        /// </summary>
        public static Frame GetRootAsFrame(ByteBuffer bb) => new Frame { __p = new Table(bb.GetInt(bb.Position) + bb.Position, bb) };

        /// <summary>
        /// Vtable offset 6 is slot 1; slot 0, the timestamp, has no accessor here. Null means the
        /// frame carries no motion table.
        /// </summary>
        public Motion? Motion { get { int o = __p.__offset(6); return o != 0 ? new Motion(__p.__indirect(o + __p.bb_pos), __p.bb) : (Motion?)null; } }

        public Dashboard? Dash { get { int o = __p.__offset(8); return o != 0 ? new Dashboard(__p.__indirect(o + __p.bb_pos), __p.bb) : (Dashboard?)null; } }
    }

    /// <summary>
    /// Motion { pitch, roll, yaw, accelerationX/Y/Z, tractionLoss, velocityX/Y/Z, angularVelocityX/Y/Z, wheels, worldVelocityX/Y/Z, worldPositionX/Y/Z }
    /// </summary>
    public struct Motion
    {
        private Table __p;

        public Motion(int i, ByteBuffer bb) { __p = new Table(i, bb); }

        /// <summary>
        /// Example: slot 3 looks at vtable offset 10; a zero there means the field was not written,
        /// and 0f is returned.
        /// </summary>
        private float Float(int slot) { int o = __p.__offset(4 + 2 * slot); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0f; }

        public float Pitch => Float(0);
        public float Roll => Float(1);
        public float Yaw => Float(2);
        public float AccelerationX => Float(3);
        public float AccelerationY => Float(4);
        public float AccelerationZ => Float(5);
        /// <summary>
        /// Slot 6 is skipped, so velocity starts at slot 7, which is vtable offset 18.
        /// </summary>
        public float VelocityX => Float(7);
        public float VelocityY => Float(8);
        public float VelocityZ => Float(9);
        public float AngularVelocityX => Float(10);
        public float AngularVelocityY => Float(11);
        public float AngularVelocityZ => Float(12);

        /// <summary>
        /// Offset 30 is slot 13, a vector of table offsets whose elements are 4 bytes each, hence j
        /// * 4. j must be below WheelsLength, and the method itself does not compare them.
        /// </summary>
        public Wheel? Wheels(int j) { int o = __p.__offset(30); return o != 0 ? new Wheel(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : (Wheel?)null; }

        /// <summary>
        /// Returns 0 when the frame has no wheel vector, so a loop bounded by this count never
        /// calls Wheels.
        /// </summary>
        public int WheelsLength { get { int o = __p.__offset(30); return o != 0 ? __p.__vector_len(o) : 0; } }

        /// <summary>
        /// The world vectors continue after the wheel slot, in slots 14 through 19.
        /// </summary>
        public float WorldVelocityX => Float(14);
        public float WorldVelocityY => Float(15);
        public float WorldVelocityZ => Float(16);
        public float WorldPositionX => Float(17);
        public float WorldPositionY => Float(18);
        public float WorldPositionZ => Float(19);
    }

    /// <summary>
    /// Wheel { surface:ubyte, slipAngle }
    /// </summary>
    public struct Wheel
    {
        private Table __p;

        public Wheel(int i, ByteBuffer bb) { __p = new Table(i, bb); }

        /// <summary>
        /// Offset 6 is slot 1; slot 0 holds the surface byte, which has no accessor.
        /// </summary>
        public float SlipAngle { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0f; } }
    }

    /// <summary>
    /// Dashboard { speed, rpm, steer, throttle, brake, gear:byte, pos:byte, bestLap, currentLap, lastLap, lapCount:ushort }
    /// </summary>
    public struct Dashboard
    {
        private Table __p;

        public Dashboard(int i, ByteBuffer bb) { __p = new Table(i, bb); }

        private float Float(int slot) { int o = __p.__offset(4 + 2 * slot); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : 0f; }

        /// <summary>
        /// Reads one byte at the slot and returns 0 when the slot is absent.
        /// </summary>
        private byte Byte(int slot) { int o = __p.__offset(4 + 2 * slot); return o != 0 ? __p.bb.Get(o + __p.bb_pos) : (byte)0; }

        public float Speed => Float(0);
        public float Rpm => Float(1);
        public float Steer => Float(2);
        public float Throttle => Float(3);
        public float Brake => Float(4);
        /// <summary>
        /// The stored byte is reinterpreted as signed, so 255 reads as -1 and values 0 to 127 are
        /// unchanged.
        /// </summary>
        public sbyte Gear => (sbyte)Byte(5);
        public byte Pos => Byte(6);
        public float BestLap => Float(7);
        public float CurrentLap => Float(8);
        public float LastLap => Float(9);
        /// <summary>
        /// Offset 24 is slot 10, read as an unsigned 16-bit value.
        /// </summary>
        public ushort LapCount { get { int o = __p.__offset(24); return o != 0 ? __p.bb.GetUshort(o + __p.bb_pos) : (ushort)0; } }
    }
}
