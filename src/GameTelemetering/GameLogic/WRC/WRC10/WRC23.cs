/*
 * Maps a fixed-layout telemetry update packet onto a packed struct and derives orientation and
 * car-relative motion from it. The struct's `Get*` methods read the left, up and forward direction
 * vectors stored in the packet. From them they compute yaw, pitch and roll in degrees, or project
 * world-frame velocity and acceleration onto those axes. `WRC23TelemetryContainer` holds the
 * latest update next to optional start, pause, resume and end events, the derived values and
 * session-state bookkeeping. `YawPitchRoll` is a plain three-angle holder.
 */
using GameReaderCommon;
using System;
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.WRC.WRC10
{
    /// <summary>
    /// Sequential layout with `Pack = 1` puts fields in declaration order with no padding. Field
    /// order and field types therefore define the byte layout, and reordering or retyping any field
    /// shifts every later one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WRC23SessionUpdate : WRC23.CMPacketBase
    {
        public WRC23Header header;
        public float shiftlights_rpm_start;
        public float shiftlights_rpm_end;
        /// <summary>
        /// These single-byte fields sit directly against the surrounding floats because packing
        /// inserts no alignment padding.
        /// </summary>
        public byte vehicle_gear_index_neutral;
        public byte vehicle_gear_index_reverse;
        public byte vehicle_gear_maximum;
        public float vehicle_engine_rpm_max;
        public float vehicle_engine_rpm_idle;
        public double stage_length;
        public float game_delta_time;
        public float shiftlights_fraction;
        public byte shiftlights_rpm_valid;
        public byte vehicle_gear_index;
        public float vehicle_speed;
        public float vehicle_transmission_speed;
        public float vehicle_position_x;
        public float vehicle_position_y;
        public float vehicle_position_z;
        public float vehicle_velocity_x;
        public float vehicle_velocity_y;
        public float vehicle_velocity_z;
        public float vehicle_acceleration_x;
        public float vehicle_acceleration_y;
        public float vehicle_acceleration_z;
        public float vehicle_left_direction_x;
        public float vehicle_left_direction_y;
        public float vehicle_left_direction_z;
        public float vehicle_forward_direction_x;
        public float vehicle_forward_direction_y;
        public float vehicle_forward_direction_z;
        public float vehicle_up_direction_x;
        public float vehicle_up_direction_y;
        public float vehicle_up_direction_z;
        public float vehicle_hub_position_bl;
        public float vehicle_hub_position_br;
        public float vehicle_hub_position_fl;
        public float vehicle_hub_position_fr;
        public float vehicle_hub_velocity_bl;
        public float vehicle_hub_velocity_br;
        public float vehicle_hub_velocity_fl;
        public float vehicle_hub_velocity_fr;
        public float vehicle_cp_forward_speed_bl;
        public float vehicle_cp_forward_speed_br;
        public float vehicle_cp_forward_speed_fl;
        public float vehicle_cp_forward_speed_fr;
        public float vehicle_brake_temperature_bl;
        public float vehicle_brake_temperature_br;
        public float vehicle_brake_temperature_fl;
        public float vehicle_brake_temperature_fr;
        public float vehicle_engine_rpm_current;
        public float vehicle_throttle;
        public float vehicle_brake;
        public float vehicle_clutch;
        public float vehicle_steering;
        public float vehicle_handbrake;
        public float stage_current_time;
        public double stage_current_distance;

        /// <summary>
        /// Expression-bodied properties have no backing storage, so these aliases add no bytes to
        /// the layout. The suffix `bl` maps to rear left, `br` to rear right, `fl` to front left
        /// and `fr` to front right.
        /// </summary>
        [RawIgnore]
        [DoNotExpose]
        public float sSuspensionVelocityRearLeft => this.vehicle_hub_velocity_bl;

        [RawIgnore]
        [DoNotExpose]
        public float sSuspensionVelocityRearRight => this.vehicle_hub_velocity_br;

        [RawIgnore]
        [DoNotExpose]
        public float sSuspensionVelocityFrontLeft => this.vehicle_hub_velocity_fl;

        [RawIgnore]
        [DoNotExpose]
        public float sSuspensionVelocityFrontRight => this.vehicle_hub_velocity_fr;

        /// <summary>
        /// Wheel speeds are read from the contact-patch forward speeds, not from hub data.
        /// </summary>
        [RawIgnore]
        [DoNotExpose]
        public float sWheelSpeedRearLeft => this.vehicle_cp_forward_speed_bl;

        [RawIgnore]
        [DoNotExpose]
        public float sWheelSpeedRearRight => this.vehicle_cp_forward_speed_br;

        [RawIgnore]
        [DoNotExpose]
        public float sWheelSpeedFrontLeft => this.vehicle_cp_forward_speed_fl;

        [RawIgnore]
        [DoNotExpose]
        public float sWheelSpeedFrontRight => this.vehicle_cp_forward_speed_fr;

        [RawIgnore]
        [DoNotExpose]
        public float cmWorldSpeedX => this.vehicle_velocity_x;

        [RawIgnore]
        [DoNotExpose]
        public float cmWorldSpeedY => this.vehicle_velocity_y;

        [RawIgnore]
        [DoNotExpose]
        public float cmWorldSpeedZ => this.vehicle_velocity_z;

        /// <summary>
        /// Yaw is measured from +Z toward +X, so forward (0,0,1) gives 0° and forward (1,0,0) gives
        /// 90°. Pitch is `asin(-Forward.Y)`, so a nose pointing upward gives a negative pitch. Roll
        /// compares the vertical parts of the left and up axes, and a level car (Left.Y 0, Up.Y 1)
        /// gives 0°.
        /// </summary>
        public YawPitchRoll GetYawPitchRoll()
        {
            var Up = new Vector3(this.vehicle_up_direction_x, this.vehicle_up_direction_y, this.vehicle_up_direction_z);
            var Left = new Vector3(this.vehicle_left_direction_x, this.vehicle_left_direction_y, this.vehicle_left_direction_z);
            var Forward = new Vector3(this.vehicle_forward_direction_x, this.vehicle_forward_direction_y, this.vehicle_forward_direction_z);


            // Normalizing keeps `Forward.Y` within [-1, 1`]`, which `Math.Asin` needs to return a
            // number instead of NaN. It also makes the atan2 ratios independent of vector length.
            Up.Normalize();
            Left.Normalize();
            Forward.Normalize();

            var yaw = Math.Atan2(Forward.X, Forward.Z);
            var pitch = Math.Asin(-Forward.Y);
            var roll = Math.Atan2(Left.Y, Up.Y);

            // Converts the radian results to degrees.
            return new YawPitchRoll(
                GeometryUtilities.RadianToDegree(yaw),
                GeometryUtilities.RadianToDegree(pitch),
                GeometryUtilities.RadianToDegree(roll)
            );
        }



        /// <summary>
        /// The result is in car axes: x along left, y along up, z along forward. With world
        /// velocity (0,0,10) and forward (0,0,1), the result is (0,0,10).
        /// </summary>
        public Vector3 GetLocalVelocity()
        {
            var worldVelocity = new Vector3(this.vehicle_velocity_x, this.vehicle_velocity_y, this.vehicle_velocity_z);
            return ToLocalVector(worldVelocity);
        }

        public Vector3 GetLocalAcceleration()
        {
            var worldAccel = new Vector3(this.vehicle_acceleration_x, this.vehicle_acceleration_y, this.vehicle_acceleration_z);
            return ToLocalVector(worldAccel);
        }
        /// <summary>
        /// Each component is the dot product of the input with one normalized car axis.
        /// Acceleration uses this same path even though the parameter name mentions velocity. The
        /// axes are rebuilt from the packet on every call rather than shared with
        /// `GetYawPitchRoll`.
        /// </summary>
        private Vector3 ToLocalVector(Vector3 worldVelocity)
        {
            var Up = new Vector3(this.vehicle_up_direction_x, this.vehicle_up_direction_y, this.vehicle_up_direction_z);
            var Left = new Vector3(this.vehicle_left_direction_x, this.vehicle_left_direction_y, this.vehicle_left_direction_z);
            var Forward = new Vector3(this.vehicle_forward_direction_x, this.vehicle_forward_direction_y, this.vehicle_forward_direction_z);
            Up.Normalize();
            Left.Normalize();
            Forward.Normalize();

            var x = Vector3.Dot(worldVelocity, Left);
            var y = Vector3.Dot(worldVelocity, Up);
            var z = Vector3.Dot(worldVelocity, Forward);
            return new Vector3(x, y, z);
        }
    }


    /// <summary>
    /// Gathers the latest packets and the values derived from them into one object.
    /// </summary>
    public class WRC23TelemetryContainer
    {
        /// <summary>
        /// Nullable, so null means no session-start packet is held.
        /// </summary>
        public WRC23SessionStart? SessionStart;
        /// <summary>
        /// Not nullable: until an update is assigned, this is the default struct with every field
        /// zero.
        /// </summary>
        public WRC23SessionUpdate SessionUpdate;

        /// <summary>
        /// Initialized to zeros so readers get a value rather than null before the first derivation
        /// is stored.
        /// </summary>
        [RawIgnore]
        public YawPitchRoll SessionUpdateYawPitchRoll { get; set; } = new YawPitchRoll(0, 0, 0);
        public Vector3 SessionUpdateLocalVelocity { get; set; } = new Vector3(0, 0, 0);
        public Vector3 SessionUpdateLocalAcceleration { get; set; } = new Vector3(0, 0, 0);

        /// <summary>
        /// Pause, resume and end are kept as separate nullable events, and each is null until one
        /// is stored.
        /// </summary>
        public WRC23SessionEvent? SessionPause;

        public WRC23SessionEvent? SessionResume;

        public WRC23SessionEvent? SessionEnd;

        public float TimeAtSessionEnd { get; set; }

        /// <summary>
        /// The last session state is paired with the time it was recorded in the next field.
        /// </summary>
        public SessionState LastSessionState;
        public DateTime LastSessionStateChangedAt;
    }
    /// <summary>
    /// Holds degrees when produced by `GetYawPitchRoll`. The parameterless constructor leaves all
    /// three angles at 0.
    /// </summary>
    public class YawPitchRoll
    {
        public double Yaw { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }

        public YawPitchRoll() { }

        public YawPitchRoll(double yaw, double pitch, double roll)
        {
            this.Yaw = yaw;
            this.Pitch = pitch;
            this.Roll = roll;
        }
    }
}
