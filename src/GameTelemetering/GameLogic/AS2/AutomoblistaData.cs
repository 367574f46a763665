/*
 * Describes a fixed binary layout as marshalled structs, so that a byte buffer can be turned into
 * fields with Marshal.PtrToStructure. ParticipantInfo is one row of the 64-row participant table
 * inside AutomoblistaData, and eCarFlags names two bits of mCarFlags. Field order, types and array
 * sizes fix every byte offset. Inserting, removing or resizing a field shifts all later fields, so
 * the layout must change only in step with whatever writes the bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.AS2
{
    /// <summary>
    /// Automobilista 2 共享内存 "$pcars2$" 的结构（游戏发布的 SharedMemory.h 布局，默认对齐），读到 mTractionControlSetting 为止
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ParticipantInfo
    {
        /// <summary>
        /// Marshalled as one byte. With default packing the 64-byte name that follows starts at
        /// offset 1, and three padding bytes then align mWorldPosition to offset 68.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool mIsActive;
        /// <summary>
        /// Fixed 64 raw bytes, copied as they are; the marshaller decodes no text.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mWorldPosition;
        public float mCurrentLapDistance;
        public uint mRacePosition;
        public uint mLapsCompleted;
        public uint mCurrentLap;
        /// <summary>
        /// The last field ends at offset 100, so each ParticipantInfo takes 100 bytes and the
        /// 64-row table takes 6400.
        /// </summary>
        public int mCurrentSector;
    }

    /// <summary>
    /// mCarFlags is a plain uint, so test bits by masking, for example (mCarFlags &amp;
    /// (uint)eCarFlags.CAR_ABS) != 0. A value of 80 has both CAR_ABS (16) and CAR_TC (64) set.
    /// </summary>
    [Flags]
    public enum eCarFlags : uint
    {
        CAR_ABS = 1 << 4,
        CAR_TC = 1 << 6,
    }

    /// <summary>
    /// Sequential with default packing, so each 4-byte field sits on a 4-byte boundary and each
    /// one-byte bool gets trailing padding. Marshal.SizeOf counts only the fields declared here, so
    /// a buffer sized from it covers only this leading part of the block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct AutomoblistaData
    {
        // Version
        public uint mVersion;
        public uint mBuildVersionNumber;

        // Game states
        public uint mGameState;
        /// <summary>
        /// Game, session and race states are kept as raw uint codes, with no enum.
        /// </summary>
        public uint mSessionState;
        public uint mRaceState;

        // Participants
        public int mViewedParticipantIndex;
        /// <summary>
        /// Nothing ties this count to mParticipantInfo, which always marshals as 64 rows whatever
        /// value arrives here.
        /// </summary>
        public int mNumParticipants;
        /// <summary>
        /// Starts at offset 28, after seven 4-byte fields, and ends at 6428, where
        /// mUnfilteredThrottle begins.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public ParticipantInfo[] mParticipantInfo;

        // Unfiltered input
        public float mUnfilteredThrottle;
        public float mUnfilteredBrake;
        public float mUnfilteredSteering;
        public float mUnfilteredClutch;

        // Vehicle information
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mCarName;
        /// <summary>
        /// mCarName begins at offset 6444, after the four unfiltered inputs, and this second
        /// 64-byte buffer begins at 6508.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mCarClassName;

        // Event information
        public uint mLapsInEvent;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTrackLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTrackVariation;
        public float mTrackLength;

        // Timings
        public int mNumSectors;
        /// <summary>
        /// A one-byte bool at offset 6712 followed by three padding bytes, so
        /// mSessionFastestLapTime starts at 6716.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool mLapInvalidated;
        public float mSessionFastestLapTime;
        public float mLastLapTime;
        public float mCurrentTime;
        public float mSplitTimeAhead;
        public float mSplitTimeBehind;
        public float mSplitTime;
        public float mEventTimeRemaining;
        public float mPersonalFastestLapTime;
        public float mWorldFastestLapTime;
        public float mCurrentSector1Time;
        public float mCurrentSector2Time;
        public float mCurrentSector3Time;
        public float mFastestSector1Time;
        public float mFastestSector2Time;
        public float mFastestSector3Time;
        public float mPersonalFastestSector1Time;
        public float mPersonalFastestSector2Time;
        public float mPersonalFastestSector3Time;
        public float mWorldFastestSector1Time;
        public float mWorldFastestSector2Time;
        public float mWorldFastestSector3Time;

        // Flags
        public uint mHighestFlagColour;
        public uint mHighestFlagReason;

        // Pit info
        public uint mPitMode;
        public uint mPitSchedule;

        // Car state
        public uint mCarFlags;
        public float mOilTempCelsius;
        public float mOilPressureKPa;
        public float mWaterTempCelsius;
        public float mWaterPressureKPa;
        public float mFuelPressureKPa;
        public float mFuelLevel;
        public float mFuelCapacity;
        public float mSpeed;
        public float mRpm;
        public float mMaxRPM;
        public float mBrake;
        public float mThrottle;
        public float mClutch;
        public float mSteering;
        public int mGear;
        public int mNumGears;
        public float mOdometerKM;
        /// <summary>
        /// One byte plus three padding bytes before the int that follows; changing the MarshalAs
        /// size would move every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool mAntiLockActive;
        public int mLastOpponentCollisionIndex;
        public float mLastOpponentCollisionMagnitude;
        /// <summary>
        /// Same one-byte-plus-padding layout as mAntiLockActive.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool mBoostActive;
        public float mBoostAmount;

        // Motion and device related
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mOrientation;
        /// <summary>
        /// Like mOrientation above, each three-element vector marshals as 12 bytes, index 0 first.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mLocalVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mWorldVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mAngularVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mLocalAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mWorldAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public float[] mExtentsCentre;

        // Wheels and tyres
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public uint[] mTyreFlags;
        /// <summary>
        /// Four-entry arrays like this one and mTyreFlags take 16 bytes each and are laid end to
        /// end.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public uint[] mTerrain;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreRPS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreSlipSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreGrip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreHeightAboveGround;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreLateralStiffness;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mBrakeDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mSuspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mBrakeTempCelsius;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreTreadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreLayerTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreCarcassTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreRimTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreInternalAirTemp;

        // Car damage
        public uint mCrashState;
        public float mAeroDamage;
        public float mEngineDamage;

        // Weather
        public float mAmbientTemperature;
        public float mTrackTemperature;
        public float mRainDensity;
        public float mWindSpeed;
        public float mWindDirectionX;
        public float mWindDirectionY;
        public float mCloudBrightness;

        // Sequence number
        public uint mSequenceNumber;

        // Additional car variables
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mWheelLocalPositionY;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mSuspensionTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mSuspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mAirPressure;
        public float mEngineSpeed;
        public float mEngineTorque;
        /// <summary>
        /// Two floats only, unlike the four-entry arrays around it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public float[] mWings;
        public float mHandBrake;

        // Additional race variables
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mCurrentSector1Times;
        /// <summary>
        /// This and the neighbouring 64-entry float arrays take 256 bytes each; the eight from
        /// mCurrentSector1Times through mLastLapTimes span 2048 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mCurrentSector2Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mCurrentSector3Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mFastestSector1Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mFastestSector2Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mFastestSector3Times;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mFastestLapTimes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mLastLapTimes;
        /// <summary>
        /// One byte per entry rather than a bool array, so each element arrives as a raw 0–255
        /// value.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mLapsInvalidated;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mRaceStates;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mPitModes;
        /// <summary>
        /// A flat array of 192 floats, 768 bytes, not split into rows here.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 * 3)] public float[] mOrientations;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public float[] mSpeeds;
        /// <summary>
        /// 4096 raw bytes each (64 × 64), kept as one flat array rather than 64 separate buffers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 * 64)] public byte[] mCarNames;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 * 64)] public byte[] mCarClassNames;

        // Additional race variables
        public int mEnforcedPitStopLap;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTranslatedTrackLocation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] mTranslatedTrackVariation;
        public float mBrakeBias;
        public float mTurboBoostPressure;
        /// <summary>
        /// 160 raw bytes (4 × 40) in one flat array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4 * 40)] public byte[] mTyreCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mPitSchedules;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mHighestFlagColours;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mHighestFlagReasons;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public uint[] mNationalities;
        public float mSnowDensity;

        // AMS2 additions
        public float mSessionDuration;
        public int mSessionAdditionalLaps;
        /// <summary>
        /// Three separate four-entry arrays for the left, centre and right readings rather than one
        /// 12-entry block.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreTempLeft;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreTempCenter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mTyreTempRight;
        /// <summary>
        /// A raw uint state value with no enum declared for it.
        /// </summary>
        public uint mDrsState;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] mRideHeight;
        public uint mJoyPad0;
        public uint mDPad;
        /// <summary>
        /// The two settings are signed ints, unlike the uint state fields above.
        /// </summary>
        public int mAntiLockSetting;
        /// <summary>
        /// This is the last declared field. To read anything beyond it, append new fields after
        /// this one in the same order as the source block.
        /// </summary>
        public int mTractionControlSetting;
    }
}
