/*
 * Mirrors the rF2 shared-memory buffers as marshallable structs. Every struct uses sequential
 * layout with Pack = 4, so fields sit in declared order and no field is aligned past 4 bytes.
 * Fixed arrays are inlined through ByValArray with their SizeConst, and the sizes of all earlier
 * fields decide where each field is read. Changing a type, an array length or the field order
 * shifts every later offset and misreads the rest of the buffer. TransitionTracker reads
 * rF2Scoring, rF2Telemetry and rF2Extended; the smaller structs below expose little beyond their
 * headers.
 */
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.rF2.rFactor2Data
{
    /// <summary>
    /// rFactor 2 共享内存插件发布的缓冲区结构（$rFactor2SMMP_*$，Pack 4），到读取的字段为止。
    /// 每个缓冲区以 mVersionUpdateBegin / mVersionUpdateEnd 开头，二者相等时数据完整。
    /// </summary>
    public class rFactor2Constants
    {
        /// <summary>
        /// Length of the vehicle arrays in rF2Telemetry, rF2Scoring and
        /// rF2SessionTransitionCapture. The number of live entries comes from a separate field such
        /// as mNumVehicles.
        /// </summary>
        public const int MAX_MAPPED_VEHICLES = 128;
        /// <summary>
        /// Length of mTrackedDamages in rF2Extended; at 16 bytes per entry, that array alone takes
        /// 8192 bytes.
        /// </summary>
        public const int MAX_MAPPED_IDS = 512;

        /// <summary>
        /// All values fit the sbyte range of rF2VehicleScoring.mControl, so that field can be cast
        /// and compared against these members.
        /// </summary>
        public enum rF2Control
        {
            Nobody = -1,
            Player = 0,
            AI = 1,
            Remote = 2,
            Replay = 3,
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Vec3
    {
        /// <summary>
        /// Three doubles, 24 bytes with no padding, embedded by value wherever a vector appears.
        /// </summary>
        public double x;
        public double y;
        public double z;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Wheel
    {
        public double mSuspensionDeflection;
        public double mRideHeight;
        public double mSuspForce;
        public double mBrakeTemp;
        public double mBrakePressure;
        public double mRotation;
        public double mLateralPatchVel;
        public double mLongitudinalPatchVel;
        public double mLateralGroundVel;
        public double mLongitudinalGroundVel;
        public double mCamber;
        public double mLateralForce;
        public double mLongitudinalForce;
        public double mTireLoad;
        public double mGripFract;
        public double mPressure;
        /// <summary>
        /// Three values per tyre; TransitionTracker reads element 1 and treats it as Kelvin.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] mTemperature;
        public double mWear;
        /// <summary>
        /// Raw 16 bytes kept as-is; the struct does no text decoding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] mTerrainName;
        public byte mSurfaceType;
        public byte mFlat;
        public byte mDetached;
        public byte mStaticUndeflectedRadius;
        /// <summary>
        /// The four single bytes above end at offset 180 from the start of the wheel, and Pack = 4
        /// lets this double start there with no padding.
        /// </summary>
        public double mVerticalTireDeflection;
        public double mWheelYLocation;
        public double mToe;
        public double mTireCarcassTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public double[] mTireInnerLayerTemperature;
        /// <summary>
        /// Brings the wheel to 260 bytes in all, so the four entries in mWheels sit 260 bytes
        /// apart.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2VehicleTelemetry
    {
        public int mID;
        /// <summary>
        /// With Pack = 4 this double follows mID at offset 4. Default alignment would have placed
        /// it at 8 and shifted every later field.
        /// </summary>
        public double mDeltaTime;
        public double mElapsedTime;
        public int mLapNumber;
        public double mLapStartET;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mVehicleName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTrackName;
        public rF2Vec3 mPos;
        public rF2Vec3 mLocalVel;
        public rF2Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public rF2Vec3[] mOri;
        public rF2Vec3 mLocalRot;
        public rF2Vec3 mLocalRotAccel;
        /// <summary>
        /// TransitionTracker reads this field along with mEngineRPM, mEngineMaxRPM, mFuel,
        /// mSpeedLimiter, mRearBrakeBias, mLocalVel and mWheels. The other telemetry fields are
        /// marshalled but not used there.
        /// </summary>
        public int mGear;
        public double mEngineRPM;
        public double mEngineWaterTemp;
        public double mEngineOilTemp;
        public double mClutchRPM;
        public double mUnfilteredThrottle;
        public double mUnfilteredBrake;
        public double mUnfilteredSteering;
        public double mUnfilteredClutch;
        public double mFilteredThrottle;
        public double mFilteredBrake;
        public double mFilteredSteering;
        public double mFilteredClutch;
        public double mSteeringShaftTorque;
        public double mFront3rdDeflection;
        public double mRear3rdDeflection;
        public double mFrontWingHeight;
        public double mFrontRideHeight;
        public double mRearRideHeight;
        public double mDrag;
        public double mFrontDownforce;
        public double mRearDownforce;
        public double mFuel;
        public double mEngineMaxRPM;
        public byte mScheduledStops;
        public byte mOverheating;
        public byte mDetached;
        public byte mHeadlights;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] mDentSeverity;
        public double mLastImpactET;
        public double mLastImpactMagnitude;
        public rF2Vec3 mLastImpactPos;
        public double mEngineTorque;
        public int mCurrentSector;
        public byte mSpeedLimiter;
        public byte mMaxGears;
        public byte mFrontTireCompoundIndex;
        public byte mRearTireCompoundIndex;
        public double mFuelCapacity;
        public byte mFrontFlapActivated;
        public byte mRearFlapActivated;
        public byte mRearFlapLegalStatus;
        public byte mIgnitionStarter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)] public byte[] mFrontTireCompoundName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)] public byte[] mRearTireCompoundName;
        public byte mSpeedLimiterAvailable;
        public byte mAntiStallActivated;
        /// <summary>
        /// The bytes from mFrontFlapActivated through this field total 4 + 18 + 18 + 2 + 2 = 44, so
        /// the float after it lands on a 4-byte boundary.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] mUnused;
        public float mVisualSteeringWheelRange;
        public double mRearBrakeBias;
        public double mTurboBoostPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mPhysicsToGraphicsOffset;
        public float mPhysicalSteeringWheelRange;
        /// <summary>
        /// Fixes the offset of mWheels, which comes last in the struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 152)] public byte[] mExpansion;
        /// <summary>
        /// Marshalled as exactly four entries, read by index 0 to 3. A default-constructed struct
        /// holds null here, and TransitionTracker skips such an entry.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public rF2Wheel[] mWheels;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Telemetry
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        /// <summary>
        /// Number of valid entries in mVehicles; TransitionTracker loops only up to this count.
        /// </summary>
        public int mNumVehicles;
        /// <summary>
        /// Always 128 entries after marshalling, whatever mNumVehicles says.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)] public rF2VehicleTelemetry[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2ScoringInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTrackName;
        public int mSession;
        /// <summary>
        /// Session clock in seconds; TransitionTracker subtracts the player's mLapStartET from it
        /// to get the current lap time.
        /// </summary>
        public double mCurrentET;
        public double mEndET;
        public int mMaxLaps;
        public double mLapDist;
        /// <summary>
        /// Eight raw bytes rather than IntPtr, so the layout is the same in 32-bit and 64-bit
        /// processes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] pointer1;
        public int mNumVehicles;
        /// <summary>
        /// Compared with the value from the previous call in TransitionTracker to log phase
        /// changes.
        /// </summary>
        public byte mGamePhase;
        public sbyte mYellowFlagState;
        /// <summary>
        /// Three entries, one per sector, copied in index order into Flags.SectorYellow.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public sbyte[] mSectorFlag;
        public byte mStartLight;
        public byte mNumRedLights;
        public byte mInRealtime;
        /// <summary>
        /// Raw bytes handed to SharedMedel.PlayerName without decoding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mPlayerName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mPlrFileName;
        public double mDarkCloud;
        public double mRaining;
        public double mAmbientTemp;
        public double mTrackTemp;
        public rF2Vec3 mWind;
        public double mMinPathWetness;
        public double mMaxPathWetness;
        public byte mGameMode;
        public byte mIsPasswordProtected;
        public ushort mServerPort;
        public uint mServerPublicIP;
        public int mMaxPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mServerName;
        /// <summary>
        /// A float among doubles; Pack = 4 needs no padding around it.
        /// </summary>
        public float mStartET;
        public double mAvgPathWetness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200)] public byte[] mExpansion;
        /// <summary>
        /// Second pointer-sized slot, also kept as raw bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] pointer2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2VehicleScoring
    {
        /// <summary>
        /// Matched against rF2VehicleTelemetry.mID to pair a car's scoring entry with its telemetry
        /// entry.
        /// </summary>
        public int mID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mDriverName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mVehicleName;
        public short mTotalLaps;
        public sbyte mSector;
        /// <summary>
        /// Signed byte that is widened to int in SharedMedel.FinishStatus.
        /// </summary>
        public sbyte mFinishStatus;
        public double mLapDist;
        public double mPathLateral;
        public double mTrackEdge;
        public double mBestSector1;
        public double mBestSector2;
        /// <summary>
        /// Lap times here are in seconds. TransitionTracker treats values of 0 or below as no time
        /// and multiplies the rest by 1000.
        /// </summary>
        public double mBestLapTime;
        public double mLastSector1;
        public double mLastSector2;
        public double mLastLapTime;
        public double mCurSector1;
        public double mCurSector2;
        public short mNumPitstops;
        public short mNumPenalties;
        public byte mIsPlayer;
        public sbyte mControl;
        public byte mInPits;
        public byte mPlace;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] mVehicleClass;
        public double mTimeBehindNext;
        public int mLapsBehindNext;
        public double mTimeBehindLeader;
        public int mLapsBehindLeader;
        /// <summary>
        /// Elapsed-time stamp at which the current lap began, on the same clock as mCurrentET.
        /// </summary>
        public double mLapStartET;
        public rF2Vec3 mPos;
        public rF2Vec3 mLocalVel;
        public rF2Vec3 mLocalAccel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public rF2Vec3[] mOri;
        public rF2Vec3 mLocalRot;
        public rF2Vec3 mLocalRotAccel;
        public byte mHeadlights;
        public byte mPitState;
        public byte mServerScored;
        public byte mIndividualPhase;
        public int mQualification;
        public double mTimeIntoLap;
        public double mEstimatedLapTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] public byte[] mPitGroup;
        /// <summary>
        /// Copied unchanged into SharedMedel.Player.Flag.
        /// </summary>
        public byte mFlag;
        public byte mUnderYellow;
        public byte mCountLapFlag;
        public byte mInGarageStall;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] mUpgradePack;
        public float mPitLapDist;
        public float mBestLapSector1;
        public float mBestLapSector2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public byte[] mExpansion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Scoring
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mBytesUpdatedHint;
        public rF2ScoringInfo mScoringInfo;
        /// <summary>
        /// Holds 128 entries. The count in use is mScoringInfo.mNumVehicles, since this struct has
        /// no count of its own.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)] public rF2VehicleScoring[] mVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2PhysicsOptions
    {
        /// <summary>
        /// TransitionTracker copies this field and mAntiLockBrakes into the float fields of
        /// AidSettings, so a byte value of 2 becomes 2.0.
        /// </summary>
        public byte mTractionControl;
        public byte mAntiLockBrakes;
        public byte mStabilityControl;
        public byte mAutoShift;
        public byte mAutoClutch;
        public byte mInvulnerable;
        public byte mOppositeLock;
        public byte mSteeringHelp;
        public byte mBrakingHelp;
        public byte mSpinRecovery;
        public byte mAutoPit;
        public byte mAutoLift;
        public byte mAutoBlip;
        public byte mFuelMult;
        public byte mTireMult;
        public byte mMechFail;
        public byte mAllowPitcrewPush;
        public byte mRepeatShifts;
        public byte mHoldClutch;
        public byte mAutoReverse;
        public byte mAlternateNeutral;
        public byte mAIControl;
        public byte mUnused1;
        public byte mUnused2;
        /// <summary>
        /// The 24 byte fields above end at offset 24, so the four floats start 4-byte aligned.
        /// </summary>
        public float mManualShiftOverrideTime;
        public float mAutoShiftOverrideTime;
        public float mSpeedSensitiveSteering;
        public float mSteerRatioSpeed;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2TrackedDamage
    {
        public double mMaxImpactMagnitude;
        public double mAccumulatedImpactMagnitude;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2VehScoringCapture
    {
        public int mID;
        public byte mPlace;
        public byte mIsPlayer;
        /// <summary>
        /// A 4-byte int plus three bytes is 7 bytes, padded to 8 so consecutive array entries stay
        /// 4-byte aligned.
        /// </summary>
        public sbyte mFinishStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2SessionTransitionCapture
    {
        public byte mGamePhase;
        /// <summary>
        /// Placed at offset 4, after three padding bytes that follow the single-byte mGamePhase.
        /// </summary>
        public int mSession;
        public int mNumScoringVehicles;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_VEHICLES)] public rF2VehScoringCapture[] mScoringVehicles;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Extended
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public byte[] mVersion;
        /// <summary>
        /// Ends a 21-byte header made of two counters and the 12-byte version. The nested options
        /// struct, whose floats need 4-byte alignment, starts at the next boundary, offset 24.
        /// </summary>
        public byte is64bit;
        /// <summary>
        /// The only part of this buffer that TransitionTracker reads.
        /// </summary>
        public rF2PhysicsOptions mPhysics;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = rFactor2Constants.MAX_MAPPED_IDS)] public rF2TrackedDamage[] mTrackedDamages;
        public byte mInRealtimeFC;
        public byte mMultimediaThreadStarted;
        public byte mSimulationThreadStarted;
        public byte mSessionStarted;
        /// <summary>
        /// Longs here are aligned to 4, not 8, because Pack = 4 caps the alignment of every field.
        /// </summary>
        public long mTicksSessionStarted;
        public long mTicksSessionEnded;
        public rF2SessionTransitionCapture mSessionTransitionCapture;
        /// <summary>
        /// Raw 128 bytes; the message fields below are likewise undecoded byte arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] mDisplayedMessageUpdateCapture;
        public byte mDirectMemoryAccessEnabled;
        public long mTicksStatusMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] mStatusMessage;
        public long mTicksLastHistoryMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] mLastHistoryMessage;
        public float mCurrentPitSpeedLimit;
        public byte mSCRPluginEnabled;
        public int mSCRPluginDoubleFileType;
        public long mTicksLSIPhaseMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)] public byte[] mLSIPhaseMessage;
        public long mTicksLSIPitStateMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)] public byte[] mLSIPitStateMessage;
        public long mTicksLSIOrderInstructionMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)] public byte[] mLSIOrderInstructionMessage;
        public long mTicksLSIRulesInstructionMessageUpdated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)] public byte[] mLSIRulesInstructionMessage;
        public int mUnsubscribedBuffersMask;
        public byte mHWControlInputEnabled;
    }

    /// <summary>
    /// 以下缓冲区只用到版本计数器（和控制缓冲区的请求字段）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Rules
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2ForceFeedback
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Graphics
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2PitInfo
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2Weather
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2HWControl
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mLayoutVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96)] public byte[] mControlName;
        public double mfRetVal;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2WeatherControl
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mLayoutVersion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2RulesControl
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mLayoutVersion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rF2PluginControl
    {
        public uint mVersionUpdateBegin;
        public uint mVersionUpdateEnd;
        public int mLayoutVersion;
        public uint mRequestEnableBuffersMask;
        public byte mRequestHWControlInput;
        public byte mRequestWeatherControlInput;
        public byte mRequestRulesControlInput;
    }
}
