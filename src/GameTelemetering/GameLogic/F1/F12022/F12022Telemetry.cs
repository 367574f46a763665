/*
 * Parses fixed-layout binary packets, each given as a whole byte array, into structs. Each packet
 * struct's static FromByteArray first parses the header with F12022PacketHeader.FromByteArray,
 * then moves a cursor through the body, which always starts at byte 24. The damage, lap, car
 * telemetry and car status parsers read only the entry at the header's playerCarIndex, located by
 * multiplying that index by a fixed entry size. The motion, lobby, classification and participant
 * parsers read all 22 entries, and the session and history parsers read a single body straight
 * through. No method checks the array length or keeps state between calls, so a short array
 * throws, except inside the car telemetry reader, which catches it.
 */
using System;
using static GameTelemetering.GameLogic.F1.F12021.F12021Telemetry;

namespace GameTelemetering.GameLogic.F1.F12022;

/// <summary>
/// F1 2022 无线电数据包定义
/// F1 2022 Packet Definition
/// </summary>
#region F1 2022
#region F1 2022 Packet ID Data
struct F12022PacketMotionData // PacketId.Motion
{
    public F12022PacketHeader header;	    // Header
    public F12022CarMotionData[] m_carMotionData;
    /// <summary>
    /// Each of these five arrays holds four consecutive floats, filled from bytes 1344 to 1423 in
    /// 16-byte groups.
    /// </summary>
    public float[] m_suspensionPosition;		// 悬架位置（后左，后右，前左，前右）
    public float[] m_suspensionVelocity;		//  悬架速度
    public float[] m_suspensionAcceleration;	//  悬架加速度
    public float[] m_wheelSpeed;				//  轮速
    public float[] wheelSlip;					//  轮打滑

    /// <summary>
    /// These floats are stored once per packet rather than once per car, and they sit after the
    /// wheel arrays at bytes 1424 to 1463.
    /// </summary>
    public float m_localVelocityX;				// 当地速度 (米/秒)
    public float m_localVelocityY;				// 当地速度 (米/秒)
    public float m_localVelocityZ;				// 当地速度 (米/秒)
    public float m_angularVelocityX;			//  角速度 (rad/s)
    public float m_angularVelocityY;			//  角速度 (rad/s)
    public float m_angularVelocityZ;			//  角速度 (rad/s)
    public float m_angularAccelerationX;		//  角加速度 (rad/s^2)
    public float m_angularAccelerationY;		//  角加速度 (rad/s^2)
    public float m_angularAccelerationZ;		//  角加速度 (rad/s^2)
    public float m_frontWheelsAngle;			//  前轮角度 (rad)
                                        /// <summary>
                                        /// 转换为F12022Motion
                                        /// </summary>
                                        /// <param name="data"> 
                                        /// data = Packet()
                                        /// </param> 
    public static F12022PacketMotionData FromByteArray(byte[] data) // 处理数据
    {
        // Needs at least 1464 bytes: 22 car entries of 60 bytes from offset 24 end at 24 + 22×60 =
        // 1344, where the suspension floats begin, and the front wheel angle float ends at 1464.
        F12022PacketMotionData F12022Motion = new F12022PacketMotionData
        {
            header = F12022PacketHeader.FromByteArray(data),

            m_carMotionData = new F12022CarMotionData[22],
            m_suspensionPosition = new float[] { BitConverter.ToSingle(data, 1344), BitConverter.ToSingle(data, 1348), BitConverter.ToSingle(data, 1352), BitConverter.ToSingle(data, 1356) },
            m_suspensionVelocity = new float[] { BitConverter.ToSingle(data, 1360), BitConverter.ToSingle(data, 1364), BitConverter.ToSingle(data, 1368), BitConverter.ToSingle(data, 1372) },
            m_suspensionAcceleration = new float[] { BitConverter.ToSingle(data, 1376), BitConverter.ToSingle(data, 1380), BitConverter.ToSingle(data, 1384), BitConverter.ToSingle(data, 1388) },
            m_wheelSpeed = new float[] { BitConverter.ToSingle(data, 1392), BitConverter.ToSingle(data, 1396), BitConverter.ToSingle(data, 1400), BitConverter.ToSingle(data, 1404) },
            wheelSlip = new float[] { BitConverter.ToSingle(data, 1408), BitConverter.ToSingle(data, 1412), BitConverter.ToSingle(data, 1416), BitConverter.ToSingle(data, 1420) },
            m_localVelocityX = BitConverter.ToSingle(data, 1424),
            m_localVelocityY = BitConverter.ToSingle(data, 1428),
            m_localVelocityZ = BitConverter.ToSingle(data, 1432),
            m_angularVelocityX = BitConverter.ToSingle(data, 1436),
            m_angularVelocityY = BitConverter.ToSingle(data, 1440),
            m_angularVelocityZ = BitConverter.ToSingle(data, 1444),
            m_angularAccelerationX = BitConverter.ToSingle(data, 1448),
            m_angularAccelerationY = BitConverter.ToSingle(data, 1452),
            m_angularAccelerationZ = BitConverter.ToSingle(data, 1456),
            m_frontWheelsAngle = BitConverter.ToSingle(data, 1460),

        };

        // Car i starts at 24 + i×60, so car 21 starts at 1284; the array was created with 22 slots
        // above, so every index gets filled.
        for (int i = 0; i < 22; i++)
        {
            F12022Motion.m_carMotionData[i] = F12022CarMotionData.FromByteArray(data, 24 + i * 60);
        }

        return F12022Motion;
    }
}

struct F12022PacketCarDamageData // Packet ID = 10
{
    public F12022PacketHeader header;	    // Header

    public CarDamageData _CarDamageData;

    public static F12022PacketCarDamageData FromByteArray(byte[] data)
    {
        // The empty CarDamageData set here is replaced by the filled copy just before returning.
        F12022PacketCarDamageData F12022PacketCarDamageData = new F12022PacketCarDamageData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            _CarDamageData = new CarDamageData(),
        };

        // Each car's entry is 42 bytes: four float wear values (16 bytes), four tyre damage bytes,
        // four brake damage bytes and 18 single-byte part fields. With playerCarIndex 3 the entry
        // starts at 24 + 3×42 = 150 and the last byte read is at 191.
        int startIndex = 24 + F12022PacketCarDamageData.header.playerCarIndex * 42;

        CarDamageData _CarDamageData = new CarDamageData
        {
            tyresWear = new float[4],
            tyresDamage = new byte[4],
            brakesDamage = new byte[4],
        };

        // Wear is read as floats, so the cursor moves 4 bytes per tyre and 16 in all; the two
        // damage arrays that follow move 1 byte per tyre.
        for (int i = 0; i < 4; i++)
        {
            _CarDamageData.tyresWear[i] = BitConverter.ToSingle(data, startIndex);
            startIndex += 4;
        }

        for (int i = 0; i < 4; i++)
        {
            _CarDamageData.tyresDamage[i] = data[startIndex];
            startIndex++;
        }

        for (int i = 0; i < 4; i++)
        {
            _CarDamageData.brakesDamage[i] = data[startIndex];
            startIndex++;
        }

        // Assigning values from the byte array to the CarDamageData fields
        _CarDamageData.frontLeftWingDamage = data[startIndex];
        startIndex++;
        _CarDamageData.frontRightWingDamage = data[startIndex];
        startIndex++;
        _CarDamageData.rearWingDamage = data[startIndex];
        startIndex++;
        _CarDamageData.floorDamage = data[startIndex];
        startIndex++;
        _CarDamageData.diffuserDamage = data[startIndex];
        startIndex++;
        _CarDamageData.sidepodDamage = data[startIndex];
        startIndex++;
        _CarDamageData.drsFault = data[startIndex];
        startIndex++;
        _CarDamageData.ersFault = data[startIndex];
        startIndex++;
        _CarDamageData.gearBoxDamage = data[startIndex];
        startIndex++;
        _CarDamageData.engineDamage = data[startIndex];
        startIndex++;
        _CarDamageData.engineMGUHWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineESWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineCEWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineICEWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineMGUKWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineTCWear = data[startIndex];
        startIndex++;
        _CarDamageData.engineBlown = data[startIndex];
        startIndex++;
        // The final byte is not followed by an increment because nothing more is read.
        _CarDamageData.engineSeized = data[startIndex];

        F12022PacketCarDamageData._CarDamageData = _CarDamageData;
        return F12022PacketCarDamageData;
    }
}

struct F12022PacketSessionData // Packet ID = 1
{
    public F12022PacketHeader header;	    // Header

    public SessionData _SessionData;
    /// <summary>
    /// 转换为F12022Session
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketSessionData FromByteArray(byte[] data) // 处理数据
    {
        // Session data is a single block rather than per-car entries, so no playerCarIndex offset
        // is applied. The body runs from byte 24 to 631, so the packet must be at least 632 bytes.
        F12022PacketSessionData f12022PcketSessionData = new F12022PacketSessionData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            _SessionData = new SessionData(),
        };
        int startIndex = 24;

        //Read the Session Data
        f12022PcketSessionData._SessionData.weather = data[startIndex]; // 天气
        startIndex++;
        // The cast to sbyte wraps, so the format's -1 (byte 255) reads as -1. The same applies to
        // trackId, the zone flags, the forecast temperatures and vehicleFiaFlags.
        f12022PcketSessionData._SessionData.trackTemperature = (sbyte)data[startIndex]; // 赛道温度
        startIndex++;
        f12022PcketSessionData._SessionData.airTemperature = (sbyte)data[startIndex]; // 环境温度
        startIndex++;
        f12022PcketSessionData._SessionData.totalLaps = data[startIndex]; // 全部的圈数
        startIndex++;
        f12022PcketSessionData._SessionData.trackLength = BitConverter.ToUInt16(data, startIndex); // 赛道长度
        startIndex += 2;
        f12022PcketSessionData._SessionData.sessionType = data[startIndex]; // 比赛类型
        startIndex++;
        f12022PcketSessionData._SessionData.trackId = (sbyte)data[startIndex]; // 赛道ID
        startIndex++;
        // The post-increment advances the cursor one byte, just as the separate startIndex++ lines
        // do elsewhere.
        f12022PcketSessionData._SessionData.formula = data[startIndex++]; // 方程式
        f12022PcketSessionData._SessionData.sessionTimeLeft = BitConverter.ToUInt16(data, startIndex); // 剩余时间
        startIndex += 2;
        f12022PcketSessionData._SessionData.sessionDuration = BitConverter.ToUInt16(data, startIndex); // 时段持续
        startIndex += 2;
        f12022PcketSessionData._SessionData.pitSpeedLimit = (data[startIndex]); // 进站限速
        startIndex++;
        f12022PcketSessionData._SessionData.gamePaused = data[startIndex]; // 暂停游戏
        startIndex++;
        f12022PcketSessionData._SessionData.isSpectating = data[startIndex]; // 旁观者
        startIndex++;
        f12022PcketSessionData._SessionData.spectatorCarIndex = data[startIndex]; // 观看汽车信息
        startIndex++;
        f12022PcketSessionData._SessionData.sliProNativeSupport = data[startIndex];
        startIndex++;
        // numMarshalZones is stored but does not limit the loop below. All 21 five-byte zones
        // (float start plus sbyte flag) are read, from byte 43 to 147, including slots past the
        // active count.
        f12022PcketSessionData._SessionData.numMarshalZones = data[startIndex];
        startIndex++;
        f12022PcketSessionData._SessionData.marshalZones = new MarshalZone[21];
        for (int i = 0; i < f12022PcketSessionData._SessionData.marshalZones.Length; i++)
        {
            MarshalZone marshalZone = new MarshalZone();
            marshalZone.zoneStart = BitConverter.ToSingle(data, startIndex);
            startIndex += 4;
            marshalZone.zoneFlag = (sbyte)data[startIndex];
            startIndex += 1;

            f12022PcketSessionData._SessionData.marshalZones[i] = marshalZone; // Assign the marshalZone struct to the session.marshalZones
        }
        f12022PcketSessionData._SessionData.safetyCarStatus = data[startIndex];
        startIndex++;
        f12022PcketSessionData._SessionData.networkGame = data[startIndex];
        startIndex++;
        // As with the marshal zones, the count is kept but all 56 eight-byte samples are read,
        // from byte 151 to 598.
        f12022PcketSessionData._SessionData.numWeatherForecastSamples = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.weatherForecastSamples = new WeatherForecastSample[56];
        for (int i = 0; i < f12022PcketSessionData._SessionData.weatherForecastSamples.Length; i++)
        {
            WeatherForecastSample weatherForecastSample = new WeatherForecastSample();
            weatherForecastSample.sessionType = data[startIndex];
            startIndex++;

            weatherForecastSample.timeOffset = data[startIndex];
            startIndex++;

            weatherForecastSample.weather = data[startIndex];
            startIndex++;

            weatherForecastSample.trackTemperature = (sbyte)data[startIndex];
            startIndex++;

            weatherForecastSample.trackTemperatureChange = (sbyte)data[startIndex];
            startIndex++;

            weatherForecastSample.airTemperature = (sbyte)data[startIndex];
            startIndex++;

            weatherForecastSample.airTemperatureChange = (sbyte)data[startIndex];
            startIndex++;

            weatherForecastSample.rainPercentage = (data[startIndex]);
            startIndex++;

            f12022PcketSessionData._SessionData.weatherForecastSamples[i] = weatherForecastSample;
        }

        // After the samples the cursor sits at 151 + 56×8 = 599.
        f12022PcketSessionData._SessionData.forecastAccuracy = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.aiDifficulty = data[startIndex];
        startIndex++;

        // The three 4-byte link identifiers are at offsets 601, 605 and 609.
        f12022PcketSessionData._SessionData.seasonLinkIdentifier = BitConverter.ToUInt32(data, startIndex);
        startIndex += 4;

        f12022PcketSessionData._SessionData.weekendLinkIdentifier = BitConverter.ToUInt32(data, startIndex);
        startIndex += 4;

        f12022PcketSessionData._SessionData.sessionLinkIdentifier = BitConverter.ToUInt32(data, startIndex);
        startIndex += 4;

        f12022PcketSessionData._SessionData.pitStopWindowIdealLap = data[startIndex];
        startIndex++;


        f12022PcketSessionData._SessionData.pitStopWindowLatestLap = data[startIndex];
        startIndex++;
        
        f12022PcketSessionData._SessionData.pitStopRejoinPosition = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.steeringAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.brakingAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.gearboxAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.pitAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.pitReleaseAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.ERSAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.DRSAssist = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.dynamicRacingLine = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.dynamicRacingLineType = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.gameMode = data[startIndex];
        startIndex++;

        f12022PcketSessionData._SessionData.ruleSet = data[startIndex];
        startIndex++;

        // timeOfDay is read as a 4-byte unsigned value at offset 627.
        f12022PcketSessionData._SessionData.timeOfDay = BitConverter.ToUInt32(data, startIndex);
        startIndex += 4;

        // This is the last byte of the body, at offset 631, so the cursor is not advanced
        // afterwards.
        f12022PcketSessionData._SessionData.sessionLength = data[startIndex];

        return f12022PcketSessionData;
    }
}

struct F12022PacketLapData // Packet ID = 2
{
    public F12022PacketHeader header;	    // Header

    public LapData _CarLapData;

    /// <summary>
    /// 转换为F12022LapData
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketLapData FromByteArray(byte[] data) // 处理数据
    {
        F12022PacketLapData F12022PacketLapData = new F12022PacketLapData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header

            _CarLapData = new LapData(),
        };

        // Each car's lap entry is 43 bytes: 24 bytes of times and distances, 14 single bytes, two
        // ushort pit timers and a final penalty byte. Only the player's entry is read, so
        // playerCarIndex 5 gives 24 + 5×43 = 239.
        int startIndex = 24 + F12022PacketLapData.header.playerCarIndex * 43;
        LapData m_carLapData = new LapData();

        m_carLapData.lastLapTimeInMS = BitConverter.ToUInt32(data, startIndex); // 最后一圈的时间
        startIndex += 4;

        m_carLapData.currentLapTimeInMS = BitConverter.ToUInt32(data, startIndex); // 本圈赛车时间
        startIndex += 4;

        m_carLapData.sector1TimeInMS = BitConverter.ToUInt16(data, startIndex); // 扇区 1时间
        startIndex += 2;

        m_carLapData.sector2TimeInMS = BitConverter.ToUInt16(data, startIndex); // 扇区2时间
        startIndex += 2;

        m_carLapData.lapDistanceInMeters = BitConverter.ToSingle(data, startIndex); // 到圈距离 
        startIndex += 4;

        m_carLapData.totalDistanceInMeters = BitConverter.ToSingle(data, startIndex); // 全部距离
        startIndex += 4;

        m_carLapData.safetyCarDelta = BitConverter.ToSingle(data, startIndex);
        startIndex += 4;

        m_carLapData.carPosition = data[startIndex]; //  当前位置
        startIndex++;

        m_carLapData.currentLapNum = data[startIndex]; // 当前圈数
        startIndex++;

        m_carLapData.pitStatus = data[startIndex]; // 进站状态
        startIndex++;

        m_carLapData.numPitStops = data[startIndex]; // 进站次数
        startIndex++;

        m_carLapData.sector = data[startIndex]; // 扇区
        startIndex++;

        m_carLapData.currentLapInvalid = data[startIndex]; // 当前圈无效
        startIndex++;

        m_carLapData.penalties = data[startIndex]; // 罚款累计，单位：秒
        startIndex++;

        m_carLapData.warnings = data[startIndex]; // 警告次数
        startIndex++;

        m_carLapData.numUnservedDriveThroughPens = data[startIndex]; // 未履行通行停留次数
        startIndex++;

        m_carLapData.numUnservedStopGoPens = data[startIndex]; // 未提供停止通行处罚的次数
        startIndex++;

        m_carLapData.gridPosition = data[startIndex]; // 格开始时的位置
        startIndex++;

        m_carLapData.driverStatus = data[startIndex]; // 司机状态
        startIndex++;

        m_carLapData.resultStatus = data[startIndex]; // 结果状态 - 无效/非活动/活动/完成/未完成/比赛。 disqualified /未分类/自动未分类/不符合要求/退役
        startIndex++;

        m_carLapData.pitLaneTimerActive = data[startIndex]; // 0 =计时器未激活，1 =计时器激活
        startIndex++;

        m_carLapData.pitLaneTimeInLaneInMS = BitConverter.ToUInt16(data, startIndex); // 车道计时器
        startIndex += 2;

        m_carLapData.pitStopTimerInMS = BitConverter.ToUInt16(data, startIndex); // 进站时间
        startIndex += 2;

        // This is the entry's last byte, 42 bytes past its start, and the cursor is not advanced
        // after it.
        m_carLapData.pitStopShouldServePen = data[startIndex]; // 待处罚

        F12022PacketLapData._CarLapData = m_carLapData;

        return F12022PacketLapData;
    }
}

struct F12022PacketLobbyInfoData
{
    public F12022PacketHeader header;	    // Header

    public LobbyInfoData[] _LobbyInfoData;
    /// <summary>
    /// 转换为F12022Lobby
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketLobbyInfoData FromByteArray(byte[] data) // 处理数据
    {
        // The body is a count byte followed by 22 entries of 53 bytes each (three id bytes, 48
        // name bytes, car number and ready status). It ends at 24 + 1 + 22×53 = 1191.
        F12022PacketLobbyInfoData F12022PacketLobbyInfo = new F12022PacketLobbyInfoData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            _LobbyInfoData = new LobbyInfoData[22],
        };

        int startIndex = 24;

        // The player count byte is skipped and not stored, so all 22 slots are filled even when
        // fewer players are present.
        startIndex++; // m_numPlayers

        LobbyInfoData[] m_lobbyInfoData = new LobbyInfoData[22]; // 22 LobbyInfoData struct

        for (int i = 0; i < m_lobbyInfoData.Length; i++)
        {
            LobbyInfoData lobbyInfoData = new LobbyInfoData();

            lobbyInfoData.aiControlled = data[startIndex];

            startIndex++;

            lobbyInfoData.teamId = data[startIndex]; // 团队ID
            startIndex++;

            lobbyInfoData.nationality = data[startIndex]; // 国籍
            startIndex++;

            // Convert.ToChar(byte) returns the char with the same code value, so each byte becomes
            // one char. Bytes above 127 are not combined into multi-byte characters, and unused
            // trailing bytes stay as '\0' in the 48-char array.
            lobbyInfoData.name = new char[48];
            for (int j = 0; j < lobbyInfoData.name.Length; j++) // 名
            {
                char name = '\0';
                name = Convert.ToChar(data[startIndex]);
                startIndex++;
                lobbyInfoData.name[j] = name;
            }

            lobbyInfoData.carNumber = data[startIndex]; // 汽车 数字
            startIndex++;

            lobbyInfoData.readyStatus = data[startIndex]; // 准备状态
            startIndex++;

            m_lobbyInfoData[i] = lobbyInfoData;
        }

        F12022PacketLobbyInfo._LobbyInfoData = m_lobbyInfoData;

        return F12022PacketLobbyInfo;
    }
}

struct F12022PacketFinalClassificationData // Packet ID = 8 
{
    public F12022PacketHeader header;	    // Header

    public FinalClassificationData[] _ClassificationData;
    /// <summary>
    /// 转换为F12022FinalClassification
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketFinalClassificationData FromByteArray(byte[] data) // 处理数据
    {
        // After a skipped car-count byte come 22 entries of 45 bytes: six bytes, a 4-byte best
        // lap, an 8-byte double total time, three bytes and three 8-byte stint arrays. Entry i
        // starts at 25 + i×45, and the last entry ends at 1015.
        F12022PacketFinalClassificationData F12022PacketFinalClassification = new F12022PacketFinalClassificationData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            _ClassificationData = new FinalClassificationData[22],
        };

        int startIndex = 24;
        startIndex++; // m_numCars

        FinalClassificationData[] m_finalClassificationData = new FinalClassificationData[22]; // 22 FinalClassificationData struct

        for (int i = 0; i < m_finalClassificationData.Length; i++)
        {
            FinalClassificationData finalClassificationData = new FinalClassificationData();

            finalClassificationData.finishingPosition = data[startIndex];
            startIndex++;

            finalClassificationData.numberOfLapsCompleted = data[startIndex];
            startIndex++;

            finalClassificationData.gridPosition = data[startIndex];
            startIndex++;

            finalClassificationData.pointsScored = data[startIndex];
            startIndex++;

            finalClassificationData.numberOFPitStops = data[startIndex];
            startIndex++;

            finalClassificationData.resultStatus = data[startIndex];
            startIndex++;

            finalClassificationData.bestLapTimeInMS = BitConverter.ToUInt32(data, startIndex);
            startIndex += 4;

            // This is the only 8-byte double read in this file, so the cursor advances by 8.
            finalClassificationData.totalRaceTime = BitConverter.ToDouble(data, startIndex);
            startIndex += 8;

            finalClassificationData.penaltiesTime = data[startIndex];
            startIndex++;

            finalClassificationData.numberOfPenalties = data[startIndex];
            startIndex++;

            finalClassificationData.numberOfTyreStints = data[startIndex];
            startIndex++;

            // The stint arrays always hold 8 entries; numberOfTyreStints does not trim them, so
            // slots past that count hold whatever bytes the packet carries.
            finalClassificationData.tyreStintsActual = new byte[8];
            for (int j = 0; j < 8; j++)
            {
                finalClassificationData.tyreStintsActual[j] = data[startIndex];
                startIndex++;
            }

            // tyreStintsVisual
            finalClassificationData.tyreStintsVisual = new byte[8];
            for (int j = 0; j < 8; j++)
            {
                finalClassificationData.tyreStintsVisual[j] = data[startIndex];
                startIndex++;
            }

            // tyreStintsEndLaps
            finalClassificationData.tyreStintsEndLaps = new byte[8];
            for (int j = 0; j < 8; j++)
            {
                finalClassificationData.tyreStintsEndLaps[j] = data[startIndex];
                startIndex++;
            }

            m_finalClassificationData[i] = finalClassificationData;
        }


        F12022PacketFinalClassification._ClassificationData = m_finalClassificationData;

        return F12022PacketFinalClassification;
    }
}

struct F12022PacketSessionHistoryData // Packet ID = 11 
{
    public F12022PacketHeader header;	    // Header

    public SessionHistoryData _SessionHistoryData;
    /// <summary>
    /// 转换为F12022SessionHistory
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketSessionHistoryData FromByteArray(byte[] data) // 处理数据
    {
        // No playerCarIndex offset is applied here: the body is read from byte 24 straight
        // through, and carIdxl is stored as its first field.
        F12022PacketSessionHistoryData F12022PacketSessionHistory = new F12022PacketSessionHistoryData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header

            _SessionHistoryData = new SessionHistoryData(),
        };

        int startIndex = 24;
        F12022PacketSessionHistory._SessionHistoryData.carIdxl = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.numLapsl = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.numTyreStintsl = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.bestLapTimeLapNuml = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.bestSector1LapNuml = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.bestSector2LapNuml = data[startIndex];
        startIndex++;

        F12022PacketSessionHistory._SessionHistoryData.bestSector3LapNuml = data[startIndex];
        startIndex++;

        // Always 100 laps of 11 bytes each (a uint lap time, three ushort sectors and a flags
        // byte), from byte 31 to 1130, whatever numLapsl holds.
        LapHistoryData[] m_lapHistoryData = new LapHistoryData[100]; // 100 LapHistoryData struct
        for (int i = 0; i < m_lapHistoryData.Length; i++)
        {
            LapHistoryData lapHistoryData = new LapHistoryData();
            lapHistoryData.lapTimeInMS = BitConverter.ToUInt32(data, startIndex);
            startIndex += 4;

            lapHistoryData.sector1TimeInMS = BitConverter.ToUInt16(data, startIndex);
            startIndex += 2;

            lapHistoryData.sector2TimeInMS = BitConverter.ToUInt16(data, startIndex);
            startIndex += 2;

            lapHistoryData.sector3TimeInMS = BitConverter.ToUInt16(data, startIndex);
            startIndex += 2;

            lapHistoryData.lapValidBitFlags = data[startIndex++];
            m_lapHistoryData[i] = lapHistoryData;
        }
        F12022PacketSessionHistory._SessionHistoryData.lapHistoryData = m_lapHistoryData;

        // The 8 stints of 3 bytes start at 1131, so the body ends at 1155 and the array must be at
        // least that long.
        TyreStintHistoryData[] m_sTyreStintHistoryData = new TyreStintHistoryData[8]; // 8 TyreStintHistoryData struct

        for (int i = 0; i < m_sTyreStintHistoryData.Length; i++)
        {
            TyreStintHistoryData tyreStintHistory = new TyreStintHistoryData();
            tyreStintHistory.endLap = data[startIndex];
            startIndex++;

            tyreStintHistory.tyreActualCompound = data[startIndex];
            startIndex++;

            tyreStintHistory.tyreVisualCompound = data[startIndex];
            startIndex++;

            m_sTyreStintHistoryData[i] = tyreStintHistory; // Assign the tireStintsHistory struct to the session.tireStintsHistory
        }

        F12022PacketSessionHistory._SessionHistoryData.tyreStintsHistoryData = m_sTyreStintHistoryData;

        return F12022PacketSessionHistory;
    }
}

struct F12022PacketParticipantData // Packet ID = 4
{
    public F12022PacketHeader header;	    // Header

    public ParticipantData[] _ParticipantData;
    /// <summary>
    /// 转换为F12022Participant
    /// </summary>
    /// <param name="data"> 
    /// data = Packet()
    /// </param> 
    public static F12022PacketParticipantData FromByteArray(byte[] data) // 处理数据
    {
        // After a skipped active-car count byte come 22 entries of 56 bytes (seven id bytes, 48
        // name bytes and yourTelemetry), ending at 25 + 22×56 = 1257.
        F12022PacketParticipantData F12022PacketParticipant = new F12022PacketParticipantData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            _ParticipantData = new ParticipantData[22],
        };

        int startIndex = 24;
        //  m_numActiveCars
        startIndex++;

        ParticipantData[] m_participantData = new ParticipantData[22]; // 22 ParticipantData struct

        for (int i = 0; i < 22; i++)
        {
            ParticipantData participantData = new ParticipantData();

            participantData.aiControlled = data[startIndex];
            startIndex++;

            participantData.driverId = data[startIndex]; // 司机 ID
            startIndex++;

            participantData.networkId = data[startIndex]; // 网络 ID
            startIndex++;

            participantData.teamId = data[startIndex]; // 团队ID
            startIndex++;

            participantData.myTeam = data[startIndex]; // 我的团队 - Whether the vehicle is MyTeam (0 = no, 1 = yes)
            startIndex++;

            participantData.raceNumber = data[startIndex]; // 比赛编号
            startIndex++;

            participantData.nationality = data[startIndex]; // 国籍 ID
            startIndex++;

            // Uses the same one-byte-per-char mapping as the lobby names, so trailing '\0' chars
            // remain in the array.
            participantData.name = new char[48];
            for (int j = 0; j < participantData.name.Length; j++) // 名
            {
                char name = '\0';
                name = Convert.ToChar(data[startIndex]);
                startIndex++;
                participantData.name[j] = name;
            }

            // yourTelemetry
            participantData.yourTelemetry = data[startIndex]; // 你的请求 - 你可以看到完整的遥测数据吗？ 0 =限制，1 =公开
            startIndex++;

            m_participantData[i] = participantData;
        }


        F12022PacketParticipant._ParticipantData = m_participantData;

        return F12022PacketParticipant;
    }
}

struct F12022PacketCarTelemetryData
{
    public F12022PacketHeader header;
    public F12022CarTelemetryData CarTelemetryData;


    public static F12022PacketCarTelemetryData FromByteArray(byte[] data)
    {
        F12022PacketCarTelemetryData F12022PacketCarTelemetryData = new F12022PacketCarTelemetryData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            CarTelemetryData = new F12022CarTelemetryData(),
        };
        // The 60-byte stride matches what F12022CarTelemetryData reads: 22 bytes of scalars, 8 of
        // brake temperatures, 8 of tyre temperatures, 2 of engine temperature, 16 of pressures and
        // 4 of surface types. For example, playerCarIndex 2 gives 24 + 2×60 = 144.
        F12022PacketCarTelemetryData.CarTelemetryData = F12022CarTelemetryData.FromByteArray(data, 24 + F12022PacketCarTelemetryData.header.playerCarIndex * 60);

        return F12022PacketCarTelemetryData;
    }
}

struct F12022CarTelemetryData // Packet ID = 6
{
    public ushort speed; // 速度
    public float throttle; // 节流阀
    public float steer; // 转向
    public float brake; // 制动器
    public byte clutch; // 踩下离合器
    public sbyte gear; // 档位
    public ushort engineRPM; // 引擎RPM
    public byte drs; // DRS 打开
    public byte revLightsPercent; // 转速灯百分比
    public ushort revLightsBitValue; // 转速灯的摆位值

    // ushortarray
    public ushort[] brakesTemperature; // 刹车片的温度(摄氏度 - 左后 右后左前右前）

    // ByteArray×3
    public byte[] tyresSurfaceTemperature;  // 轮胎温度（摄氏度）
    public byte[] tyresInnerTemperature;    // 轮胎内部温度（摄氏度）
    public ushort engineTemperature;        // 发动机温度

    // floatArray
    public float[] tyresPressure;   // 胎压（每平方英寸磅）

    // ByteArray
    public byte[] surfaceType; //  4轮胎所在表面的驾驶表面类型

    public static F12022CarTelemetryData FromByteArray(byte[] data, int startIndex)
    {
        // Simply forwards to f12022CarTelemetryDatass with the same arguments.
        return f12022CarTelemetryDatass(data, startIndex);
    }

    public static F12022CarTelemetryData f12022CarTelemetryDatass(byte[] data, int startIndex)
    {
        F12022CarTelemetryData _CarTelemetryData = new F12022CarTelemetryData();

        // speed is read outside both try blocks, so an offset past the array end throws to the
        // caller here, while later read failures do not.
        _CarTelemetryData.speed = BitConverter.ToUInt16(data, startIndex); // 速度
        // Any exception in this block is swallowed. The struct is then returned with the fields up
        // to the failing read set and the rest at their defaults: numbers zero and arrays null.
        try
        {
            startIndex += 2;
            _CarTelemetryData.throttle = BitConverter.ToSingle(data, startIndex); // 节流阀
            startIndex += 4;
            _CarTelemetryData.steer = BitConverter.ToSingle(data, startIndex); // 转向
            startIndex += 4;
            _CarTelemetryData.brake = BitConverter.ToSingle(data, startIndex); // 制动器
            startIndex += 4;
            _CarTelemetryData.clutch = data[startIndex]; // 踩下离合器
            startIndex++;
            // Raw values 0 to 9 are kept as the gear, and any other byte, including 255, becomes
            // -1. For example, 4 gives gear 4 and 255 gives -1.
            int rawGears = data[startIndex];
            if (rawGears < 10)
            {
                _CarTelemetryData.gear = Convert.ToSByte(rawGears); // 档位
            }
            else
            {
                _CarTelemetryData.gear = -1;
            }
            startIndex++;
            _CarTelemetryData.engineRPM = BitConverter.ToUInt16(data, startIndex); // 引擎RPM
            startIndex += 2;
            _CarTelemetryData.drs = data[startIndex]; // DRS 打开
            startIndex++;
            _CarTelemetryData.revLightsPercent = data[startIndex]; // 转速灯百分比
            startIndex++;
            _CarTelemetryData.revLightsBitValue = BitConverter.ToUInt16(data, startIndex); // 转速灯的摆位比特值
            startIndex += 2;

            // The inner catch keeps array read failures from reaching the outer one. Arrays filled
            // before the failing read stay assigned, the partly filled array keeps zeros in its
            // unread slots, and later arrays stay null.
            try
            {
                _CarTelemetryData.brakesTemperature = new ushort[4];
                for (int i = 0; i < 4; i++)
                {
                    _CarTelemetryData.brakesTemperature[i] = BitConverter.ToUInt16(data, startIndex); // 刹车片的温度(摄氏度 - 左后 右后 左前 右前）
                    startIndex += 2;
                }

                _CarTelemetryData.tyresSurfaceTemperature = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    _CarTelemetryData.tyresSurfaceTemperature[i] = data[startIndex]; // 轮胎温度（摄氏度）
                    startIndex++;
                }

                _CarTelemetryData.tyresInnerTemperature = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    _CarTelemetryData.tyresInnerTemperature[i] = data[startIndex]; // 轮胎内部温度（摄氏度）
                    startIndex++;
                }

                _CarTelemetryData.engineTemperature = BitConverter.ToUInt16(data, startIndex); // 发动机温度（摄氏度）
                startIndex += 2;

                _CarTelemetryData.tyresPressure = new float[4];
                for (int i = 0; i < 4; i++)
                {
                    _CarTelemetryData.tyresPressure[i] = BitConverter.ToSingle(data, startIndex); // 胎压（每平方英寸磅）
                    startIndex += 4;
                }

                // SurfaceType
                _CarTelemetryData.surfaceType = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    _CarTelemetryData.surfaceType[i] = (data[startIndex]); //  4轮胎所在表面的驾驶表面类型
                    startIndex++;
                }
            }
            catch (Exception)
            {
            }
        }
        catch (Exception)
        {

        }
        return _CarTelemetryData;
    }

}

struct F12022CarStatusData
{
    public byte tractionControl; // 牵引力控制 - 0（off） - 1（medium） - 2（full）
    public byte antiLockBrakes; // 防抱死制动系统启用 - 0（off） - 1（on）
    public byte fuelMix; // 燃料 0 = lean，1 = standard，2 = rich， 3 = max
    public byte frontBrakeBias; // 前置刹车平衡 - %
    public byte pitLimiterStatus; // 维修站限制状态 - 0 = no， 1 = yes
    public float fuelInTank; // 当前油箱燃油量（公斤）
    public float fuelCapacity; // 燃油箱容量（公斤）
    public float fuelRemainingLaps; // 剩余燃料可行驶的圈数
    public ushort maxRPM; // 引擎RPM
    public ushort idleRPM; // 引擎IDL RPM
    public byte maxGears; // 档位最大数量

    public byte drsAllowed; // 允许DRS - 0 = no， 1 = yes
    public ushort drsActivationDistance; // 距离赛道的距离用于DRS激活（米） #

    public byte[] tyresWear; // 轮胎磨损%
    public byte actualTyreCompound; // 实际化合物轮胎
    public byte visualTyreCompound; // 视觉标志（TyreVisualCompound）
    public byte tyresAgeLaps; // 轮胎年龄(圈数)

    public byte[] tyresDamage; // 轮胎损坏% （0=没有损坏，1=完全损坏）
    public byte frontLeftWingDamage; // 左翼损数
    public byte frontRightWingDamage; // 右翼损坏
    public byte rearWingDamage; // 后翼损坏
    public byte drsFault;
    public byte engineDamage;
    public byte gearBoxDamage;
    public sbyte SetERS2020;

    public sbyte vehicleFiaFlags; // FIA 对赛车的旗帜（正确的制服）

    public float ersStoreEnergy;
    public float ERSStoreEnergyPercent; // 在能源法索的百分比存储  存储的能量， % 已部署完毕
    public byte ersDeployMode; // ERS部署模式

    public float ERSHarvestedThisLapMGUK;
    public float ERSHarvestedThisLapMGUKPercent; // 本圈内通过MGU-K收集的能级 获得的能量， % 通过部署MGU-K部署的能量， % 使用通过MGU-K 在这一圈获得的能量 % 在这一圈获得的能量

    public float ersHarvestedThisLapMGUH; // 本圈通过MGU-H收集的能量
    public float ersDeployedThisLap; // 本圈部署的能量

    public byte IsNetworkPaused;

    /// <summary>
    /// The cursor covers 47 bytes: five settings bytes, three fuel floats, two RPM ushorts, two
    /// bytes, the DRS distance ushort, four tyre and flag bytes, the stored energy float, the
    /// deploy mode byte, three lap energy floats and the pause byte. This matches the 47-byte
    /// stride used by F12022PacketCarStatusData.
    /// </summary>
    public static F12022CarStatusData FromByteArray(byte[] data, int startIndex)
    {
        F12022CarStatusData f12022CarStatusData = new F12022CarStatusData();

        f12022CarStatusData.tractionControl = data[startIndex];
        startIndex++;

        f12022CarStatusData.antiLockBrakes = data[startIndex];
        startIndex++;

        f12022CarStatusData.fuelMix = data[startIndex];
        startIndex++;

        f12022CarStatusData.frontBrakeBias = data[startIndex];
        startIndex++;

        f12022CarStatusData.pitLimiterStatus = data[startIndex];
        startIndex++;

        f12022CarStatusData.fuelInTank = BitConverter.ToSingle(data, startIndex);
        startIndex += 4;

        f12022CarStatusData.fuelCapacity = BitConverter.ToSingle(data, startIndex);
        startIndex += 4;

        f12022CarStatusData.fuelRemainingLaps = BitConverter.ToSingle(data, startIndex);
        startIndex += 4;

        f12022CarStatusData.maxRPM = BitConverter.ToUInt16(data, startIndex);
        startIndex += 2;

        f12022CarStatusData.idleRPM = BitConverter.ToUInt16(data, startIndex);
        startIndex += 2;

        f12022CarStatusData.maxGears = data[startIndex];
        startIndex++;

        f12022CarStatusData.drsAllowed = data[startIndex];
        startIndex++;

        f12022CarStatusData.drsActivationDistance = BitConverter.ToUInt16(data, startIndex);
        startIndex += 2;

        f12022CarStatusData.actualTyreCompound = data[startIndex];
        startIndex++;

        f12022CarStatusData.visualTyreCompound = data[startIndex];
        startIndex++;

        f12022CarStatusData.tyresAgeLaps = data[startIndex];
        startIndex++;

        f12022CarStatusData.vehicleFiaFlags = (sbyte)data[startIndex];
        startIndex++;

        // The raw float is divided by 4,000,000 and multiplied by 100, so 2,000,000 becomes 50 and
        // 4,000,000 becomes 100. The three per-lap energy floats below use the same scaling.
        f12022CarStatusData.ersStoreEnergy = (BitConverter.ToSingle(data, startIndex)) / 4000000f * 100; // 能量储存
        startIndex += 4;

        f12022CarStatusData.ersDeployMode = data[startIndex]; // 能量释放提升模式 – none  – 中等 – 超车 – 极据
        startIndex++;

        f12022CarStatusData.ERSHarvestedThisLapMGUK = (BitConverter.ToSingle(data, startIndex)) / 4000000f * 100; // MGU - K收集的能量
        startIndex += 4;

        f12022CarStatusData.ersHarvestedThisLapMGUH = (BitConverter.ToSingle(data, startIndex)) / 4000000f * 100; // 能量收集
        startIndex += 4;

        f12022CarStatusData.ersDeployedThisLap = (BitConverter.ToSingle(data, startIndex)) / 4000000f * 100; // 本圈部署的电能
        startIndex += 4;

        // This is the entry's last byte, 46 bytes past its start, so the cursor is not advanced.
        f12022CarStatusData.IsNetworkPaused = data[startIndex]; // 是否连接游戏，确保准备就绪 0 = not paused, 1 = paused

        return f12022CarStatusData;
    }
}

struct F12022PacketCarStatusData // Packet ID = 7
{
    public F12022PacketHeader header;
    public F12022CarStatusData carStatusData;

    public static F12022PacketCarStatusData FromByteArray(byte[] data)
    {
        // The empty F12022CarStatusData set here is replaced by the parsed entry on the next
        // statement.
        F12022PacketCarStatusData F12022PacketCarStatusData = new F12022PacketCarStatusData
        {
            header = F12022PacketHeader.FromByteArray(data), // Read the header
            carStatusData = new F12022CarStatusData()
        };
        // Only the player's entry is parsed, so playerCarIndex 10 gives an offset of 24 + 10×47 =
        // 494.
        F12022PacketCarStatusData.carStatusData = F12022CarStatusData.FromByteArray(data, 24 + F12022PacketCarStatusData.header.playerCarIndex * 47);
        return F12022PacketCarStatusData;
    }
}
#endregion
#endregion
