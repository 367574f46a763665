/*
 * Turns one frame of per-car telemetry into derived race data: lap progress, gaps, positions in
 * class, pit state, sector splits and spotter geometry. ComputeOpponents adds the player's car to
 * the current frame and runs ComputeOpponentsData. That method links each car to its entry from
 * the previous frame by Id, then fills the derived fields in three passes over the list, in order.
 * It finishes by storing session-wide best splits and best-lap references on the frame. Per-car
 * DeltaStore objects and the time of the last delta sample are kept on the instance between calls,
 * so it must see frames in time order.
 */
using GameTelemetering.Utils;
using GameTelemetering.Utils.ComputeOpponents;
using GameTelemetering.Utils.Delta;
using GameReaderCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Interop;
using NLog;
using System.Windows.Markup;
using System.Data.SqlTypes;
using System.Windows.Media.Animation;
using WoteverCommon.Extensions;
using System.Windows.Ink;
using AssettoCorsaSharedMemory;
using System.Collections.Concurrent;
using GameReaderCommon.GameSettings.Car;
using System.Drawing;

namespace GameTelemetering.Utils.ComputeOpponents
{
    /// <summary>
    /// Holds the current and previous frames in data. Calls must arrive in frame order, because
    /// every carried-over value is read through each car's link to its previous-frame entry.
    /// </summary>
    public class GameManagerBase : Opponent
    {
        /// <summary>
        /// Game time of the last accepted delta sample, read and moved forward only by
        /// ShouldUpdateMicroSectorDelta.
        /// </summary>
        private TimeSpan lastDeltaUpdate;

        protected StatusData<GameData> NewData
        {
            get
            {
                return (data.GameNewData);
            }
        }

        protected StatusData<GameData> OldData
        {
            get
            {
                return (data.GameOldData);
            }
        }

        /// <summary>
        /// Holds both the current frame (NewData) and the previous one (OldData); every comparison
        /// with the previous frame reads from here.
        /// </summary>
        protected GameData<GameData> data = new GameData<GameData>();
        /// <summary>
        /// Keyed by opponent Id and never cleared, so each car keeps one DeltaStore across frames
        /// and sessions.
        /// </summary>
        private Dictionary<string, DeltaStore> DeltaStores = new Dictionary<string, DeltaStore>();

        public SimhubGapMode SimhubGapMode { get; set; }
        public LeaderBoardGapMode LeaderBoardGapMode { get; set; }
        public CarManager CarManager { get; private set; }
        public GameReaderCommon.ITrackStatisticsProvider TrackStatisticsProvider { get; set; }

        public GameManagerBase()
        {
        }

        /// <summary>
        /// If no current frame exists yet, builds one with default unit settings and an empty
        /// opponent list. It then appends a player entry named "Me" from the arguments and runs the
        /// full computation on that list.
        /// </summary>
        public void ComputeOpponents(String carname,  TimeSpan BastLaptime, double[] _CarCoordinates, int _Position)
        {
            if (data.NewData == null)
            {
                var unit = new GameUnitSettings();
                data.NewData = new StatusData<GameData>(true, unit);
                data.NewData.Opponents = new List<Opponent>();
            }
            data.NewData.Opponents.Add(new Opponent() { CarName = carname, BestLapTime = BastLaptime, Coordinates = _CarCoordinates, IsPlayer = true, Position = _Position, Name = "Me"});

            this.ComputeOpponentsData(data.NewData.Opponents);
        }

        /// <summary>
        /// Works in three passes. The first normalises each car and links it to the previous frame.
        /// The second, after class positions are counted, computes gaps and deltas; it needs
        /// PlayerOpponent and the leader from the first pass. The third computes values relative to
        /// the player and class, pit state and split deltas; it needs the gaps from the second.
        /// Last come the frame-level results.
        /// </summary>
        private void ComputeOpponentsData(List<Opponent> Opponents)
        {
            Dictionary<int, BestOpponentSplit> BestSessionSectorTimes = new Dictionary<int, BestOpponentSplit>();
            Dictionary<int, BestOpponentSplit> BestSessionSectorTimes_PlayerClass = new Dictionary<int, BestOpponentSplit>();
            DateTime Now = DateTime.Now;

            Opponent BestLapOpponent = null;
            Opponent BestLapOpponentSameClass = null;
            Opponent PlayerOpponent = null;

            // Called before the empty-list check, so the throttle mark still moves forward on
            // frames that have no cars.
            bool updateSectorDeltas = ShouldUpdateMicroSectorDelta();

            if (Opponents.Count == 0)
            {
                return;
            }

            TimeSpan BestLaptime = TimeSpan.Zero;
            TimeSpan BestLaptimePlayer = TimeSpan.Zero;

            // One reference lap time in seconds, shared by every gap call in this frame. It is 0
            // when nobody has a lap.
            double ReferenceBestLapTime = GetReferenceBestLapTime(Opponents);

            // On a new session type or a restart, cars are not linked to the previous frame. All
            // carried-over values (start positions, pit data, best splits) then start again from
            // the current data.
            bool isSessionChange = data.NewData.SessionTypeName != data.OldData?.SessionTypeName
                    ||
                (data?.OldData?.IsSessionRestart ?? false);



            foreach (var i in Opponents)
            {
                // Id falls back to Name before the name is trimmed, so the key keeps any padding
                // the game sent.
                i.Id = i.Id ?? i.Name;
                i.Name = i.Name?.Trim('\0')?.Trim();

                if (string.IsNullOrEmpty(i.Initials) && !string.IsNullOrEmpty(i.Name))
                {
                    i.Initials = i.Name.GetInitials(3);
                }
                if (string.IsNullOrEmpty(i.ShortName) && !string.IsNullOrEmpty(i.Name))
                {
                    i.ShortName = i.Name.GetShortName();
                }
                // Links to the previous frame's entry with the same Id. Clearing that entry's own
                // LastData means each car references at most one earlier frame, so the chain never
                // grows.
                if (!isSessionChange && OldData != null && OldData.Opponents != null)
                {
                    i.LastData = OldData.Opponents.FirstOrDefault(i2 => i2.Id == i.Id);
                    if (i.LastData != null)
                    {
                        i.LastData.LastData = null;
                    }
                }

                // The start position comes from the previous frame. The first valid Position seen
                // is kept as the start, and a stored value of zero or less is replaced.
                i.StartPosition = i.LastData?.StartPosition;
                if ((i.StartPosition ?? 0) <= 0)
                {
                    i.StartPosition = i.Position;
                }

                if (i.CurrentLap != null && i.TrackPositionPercent != null)
                {
                    i.TrackPositionPercentRaw = i.TrackPositionPercent;
                    if (i.TrackPositionPercent < 0)
                    {
                        // Folds negative values into the range -1..0; the loop below then lifts
                        // them into 0..1. Example: -1.3 becomes -0.3, then 0.7.
                        i.TrackPositionPercent = -((-i.TrackPositionPercent) % 1);
                    }
                    while (i.TrackPositionPercent < 0)
                    {
                        i.TrackPositionPercent += 1;
                    }
                    // Values above 1 keep only their fractional part, so 1.25 becomes 0.25. A
                    // value of exactly 1 is left unchanged.
                    while (i.TrackPositionPercent > 1)
                    {
                        i.TrackPositionPercent = i.TrackPositionPercent % 1;
                    }
                    // Continuous lap progress, used only if the game gave none. Example:
                    // CurrentLap 3 at 0.4 of the track gives 2.4.
                    i.CurrentLapHighPrecision = i.CurrentLapHighPrecision ?? ((i.CurrentLap - 1) + i.TrackPositionPercent);
                    if (i.LastData != null)
                    {
                        if (i.LastData.CurrentLapHighPrecision != null && i.IsConnected)
                        {
                            double? NewCurrentLapHighPrecision = null;
                            // Corrects frames where the lap counter and track position wrap at the
                            // line at different moments. A jump of more than half a lap is changed
                            // by one lap only when the car is within 1% of the line.
                            if (Math.Abs(i.CurrentLapHighPrecision.Value - i.LastData.CurrentLapHighPrecision.Value) > 0.5)
                            {
                                if (i.TrackPositionPercent < 0.01
                                    || i.TrackPositionPercent > 0.99)
                                {
                                    if (i.CurrentLapHighPrecision.Value > i.LastData.CurrentLapHighPrecision.Value)
                                    {
                                        if (i.CurrentLapHighPrecision.Value - 1 >= i.LastData.CurrentLapHighPrecision.Value)
                                        {
                                            // Example: last 2.98, now lap 4 at 0.995 gives 3.995.
                                            // Taking away one lap gives 2.995, which is still
                                            // ahead of 2.98, so the counter ticked early and 2.995
                                            // is used.
                                            NewCurrentLapHighPrecision = i.CurrentLapHighPrecision.Value - 1;
                                        }
                                    }
                                    else if (i.CurrentLapHighPrecision.Value < i.LastData.CurrentLapHighPrecision.Value)
                                    {
                                        if (i.CurrentLapHighPrecision.Value + 1 >= i.LastData.CurrentLapHighPrecision.Value)
                                        {
                                            // Example: last 2.99, now lap 3 at 0.005 gives 2.005.
                                            // Adding one lap gives 3.005, which is at least 2.99,
                                            // so the position wrapped before the counter and 3.005
                                            // is used.
                                            NewCurrentLapHighPrecision = i.CurrentLapHighPrecision.Value + 1;
                                        }
                                    }
                                }
                            }

                            if (NewCurrentLapHighPrecision != null)
                            {
                                i.CurrentLapHighPrecision = NewCurrentLapHighPrecision;
                            }
                        }
                    }


                    // Update Lap Start
                    var lastCarInPitState = i.LastData;
                    if (lastCarInPitState != null)
                    {
                        if (i.LastData.TrackPositionPercent != null)
                        {
                            if (i.TrackPositionPercent != null)
                            {
                                // Going from above 0.9 to below 0.1 is taken as a line crossing,
                                // and the lap start is set to this frame's time.
                                if (i.LastData.TrackPositionPercent > 0.9 && i.TrackPositionPercent < 0.1)
                                {
                                    i.GuessedLapStartTime = Now;
                                }
                            }

                        }
                    }
                    // If no crossing was seen, the previous frame's lap start is kept. A car seen
                    // for the first time starts timing now.
                    i.GuessedLapStartTime = i.GuessedLapStartTime ?? i.LastData?.GuessedLapStartTime ?? DateTime.Now;
                    // A lap time is derived from the guessed start only when the game did not
                    // supply one.
                    i.CurrentLapTime = i.CurrentLapTime ?? (Now - i.GuessedLapStartTime.Value);
                }
                if (i.CurrentLapTime != null)
                {
                    // A lap time of zero or less is treated as unknown.
                    if (i.CurrentLapTime <= TimeSpan.Zero)
                    {
                        i.CurrentLapTime = null;
                    }
                }

                if (i.IsPlayer)
                {
                    NewData.CarClass = i.CarClass;
                    PlayerOpponent = i;
                }

                // Reuses the car's DeltaStore from earlier frames, creating one on first sight of
                // this Id.
                i.DeltaStore = this.DeltaStores.GetOrAdd(i.Id, () => new DeltaStore(), false);

                if (i.CurrentLapHighPrecision != null && updateSectorDeltas)
                {
                    // Records distance covered (lap progress times track length) against game
                    // time. This happens only on throttled frames in MicroSectors mode.
                    i.DeltaStore.StoreData(i.CurrentLapHighPrecision.Value * data.NewData.TrackLength, NewData.GuessedElaspedGameTime);
                }
            }

            // The first entry in the list is taken as overall leader, so the caller's list order
            // decides who leads.
            Opponent opponentLeader = Opponents.First();
            var opponentsWithBestLapTime = Opponents.Where(i => i.BestLapTime > TimeSpan.Zero).ToList();
            if (opponentsWithBestLapTime.Count > 0)
            {
                BestLaptime = opponentsWithBestLapTime.Min(i => i.BestLapTime);
                BestLaptimePlayer = PlayerOpponent?.BestLapTime ?? TimeSpan.Zero;
            }

            var opponentsCountPerClass = new Dictionary<string, int>();
            // Orders by Position, then LivePosition, then best lap; zeros and missing laps sort
            // last. Within each class the counter gives 1, 2, 3… in that order. Example: classes
            // A, B, A give 1, 1, 2.
            foreach (var opponent in Opponents.OrderBy(i => i.Position == 0 ? 9999 : i.Position).ThenBy(i => i.LivePosition == 0 ? 9999 : i.LivePosition).ThenBy(i => (i.BestLapTime > TimeSpan.Zero ? i.BestLapTime : TimeSpan.FromDays(9999))).ToList())
            {
                // Starts a class counter at 1. A null class is counted together with the empty
                // class name.
                opponentsCountPerClass.GetOrAdd(opponent.CarClass ?? "", () => 1, false);
                opponent.PositionInClass = opponentsCountPerClass[opponent.CarClass ?? ""];
                opponentsCountPerClass[opponent.CarClass ?? ""] = opponentsCountPerClass[opponent.CarClass ?? ""] + 1;
            }



            foreach (var i in Opponents)
            {
                // The class start position is carried over like StartPosition, falling back to the
                // class position just counted.
                i.StartPositionClass = i.LastData?.StartPositionClass;
                if ((i.StartPositionClass ?? 0) <= 0)
                {
                    i.StartPositionClass = i.PositionInClass;
                }


                // Best splits are merged before lap times are clamped below, so negative sector
                // values from the game are compared as they arrive.
                UpdateSectorsData(i);


                if (i.BestLapTime < TimeSpan.Zero)
                {
                    i.BestLapTime = TimeSpan.Zero;
                }
                if (i.LastLapTime < TimeSpan.Zero)
                {
                    i.LastLapTime = TimeSpan.Zero;
                }


                // The fastest positive best lap wins. On a tie the car met first in the list is
                // kept.
                if (BestLapOpponent == null && i.BestLapTime > TimeSpan.Zero)
                {
                    BestLapOpponent = i;
                }
                else
                if (BestLapOpponent != null && i.BestLapTime > TimeSpan.Zero && BestLapOpponent.BestLapTime > i.BestLapTime)
                {
                    BestLapOpponent = i;
                }


                if (PlayerOpponent != null)
                {
                    if (i.CarClass == PlayerOpponent.CarClass)
                    {
                        if (BestLapOpponentSameClass == null && i.BestLapTime > TimeSpan.Zero)
                        {
                            BestLapOpponentSameClass = i;
                        }
                        else
                        if (BestLapOpponentSameClass != null && i.BestLapTime > TimeSpan.Zero && BestLapOpponentSameClass.BestLapTime > i.BestLapTime)
                        {
                            BestLapOpponentSameClass = i;
                        }
                    }
                }


                // Player-relative data is computed only for other cars when both cars have lap
                // progress and the car has position and coordinates.
                if (!i.IsPlayer && PlayerOpponent != null && PlayerOpponent.CurrentLapHighPrecision != null && i.CurrentLapHighPrecision != null && i.TrackPositionPercent != null && i.Coordinates != null)
                {
                    GameManagerBaseGapHelpers.UpdatePlayerRelativeData(
                        this.SimhubGapMode,
                        PlayerOpponent,
                        updateSectorDeltas,
                        i,
                        ReferenceBestLapTime,
                        data.NewData.TrackLength,
                        data.NewData.GuessedElaspedGameTime);
                }

                // A leader that is also the player gets a gap of 0 here. A leader that is not the
                // player gets no gap from this block.
                if (i != opponentLeader && i.CurrentLapHighPrecision != null)
                {
                    GameManagerBaseGapHelpers.UpdateGapToLeader(
                        this.SimhubGapMode,
                        updateSectorDeltas,
                        opponentLeader,
                        i,
                        ReferenceBestLapTime,
                        data.NewData.TrackLength,
                        data.NewData.GuessedElaspedGameTime);
                }
                else if (i == opponentLeader && i == PlayerOpponent)
                {
                    i.GaptoLeaderSimHub = 0;
                }



                // A gap or lap count supplied by the game takes priority. The computed gap is used
                // only when both are missing.
                if (i.GaptoLeader == null && i.LapsToLeader == null)
                {
                    i.GaptoLeader = i.GaptoLeaderSimHub;
                }

                if (opponentLeader != i)
                {
                    if (i.CurrentLapHighPrecision != null && opponentLeader.CurrentLapHighPrecision != null)
                    {
                        // Whole laps behind the leader, truncated. Example: leader 10.7 and car
                        // 8.6 give 2.1, so 2. A car at 9.9 gives 0.
                        i.LapsToLeader = (int)Math.Truncate(opponentLeader.CurrentLapHighPrecision.Value - i.CurrentLapHighPrecision.Value);
                    }
                }

                if (i.CurrentLapHighPrecision != null && PlayerOpponent != null)
                {
                    if (PlayerOpponent.CurrentLapHighPrecision != null)
                    {
                        if (!i.IsPlayer)
                        {
                            // Positive when the car is ahead of the player in laps, negative when
                            // behind.
                            i.LapsToPlayer = (int)Math.Truncate(i.CurrentLapHighPrecision.Value - PlayerOpponent.CurrentLapHighPrecision.Value);
                        }
                    }
                }


                if (BestLaptime > TimeSpan.Zero && i.BestLapTime > TimeSpan.Zero)
                {
                    // Seconds slower than the session's best lap, never negative. Example: best
                    // 90.0 s and this car 91.25 s give 1.25.
                    i.DeltaToBest = Math.Max(0, 0 - (BestLaptime - i.BestLapTime).TotalSeconds);
                }
                else
                {
                    i.DeltaToBest = null;
                }

                if (BestLaptimePlayer > TimeSpan.Zero && i.BestLapTime > TimeSpan.Zero)
                {
                    // Positive when this car's best lap is slower than the player's.
                    i.DeltaToPlayer = (i.BestLapTime - BestLaptimePlayer).TotalSeconds;
                }
                else
                {
                    i.DeltaToPlayer = null;
                }

                if (i.StartPosition > 0 && i.Position > 0)
                {
                    // Positive means places gained. Example: start 5, now 3 gives 2.
                    i.RacePositionGain = i.StartPosition - i.Position;
                }
                if (i.StartPositionClass > 0 && i.PositionInClass > 0)
                {
                    i.RacePositionClassGain = i.StartPositionClass - i.PositionInClass;
                }
            }
            // The first car in the list with the player's class is used as the class reference
            // (class leader) for class gaps and laps.
            var playerClassOpponent = Opponents.FirstOrDefault(i => i.CarClass == data.NewData.CarClass);
            var opponentPlayer = Opponents.FirstOrDefault(i => i.IsPlayer);
            // A missing player gap becomes 0 here.
            double? playerOpponentGapToLeader = (opponentPlayer?.GaptoLeader).GetValueOrDefault();
            // When the class reference is the overall leader, its gap counts as 0.
            var opponentsLeaderGap = (playerClassOpponent != opponentLeader) ? (playerClassOpponent?.GaptoLeader) : 0;
            // The highest lap count in the field, with missing laps counted as 0. The out-lap test
            // uses it.
            var opponentsCurrentLap = Opponents.Select(i => i.CurrentLap.GetValueOrDefault()).Max();
            foreach (var i in Opponents)
            {
                if (playerOpponentGapToLeader != null)
                {
                    if (i.GaptoLeader != null && !i.IsPlayer)
                    {
                        // Positive means behind the player. Example: this car 12.5 s, player 8.0 s
                        // gives 4.5.
                        i.GaptoPlayer = i.GaptoLeader.Value - playerOpponentGapToLeader.Value;
                    }
                    else
                    if (i == opponentLeader && PlayerOpponent != null && !i.IsPlayer)
                    {
                        // The leader may have no gap of its own, so its gap to the player is the
                        // player's gap to the leader with the sign flipped.
                        i.GaptoPlayer = -PlayerOpponent.GaptoLeader;
                    }

                }
                if (i.CarClass == data.NewData.CarClass && opponentsLeaderGap != null)
                {
                    if (i.GaptoLeader != null)
                    {
                        i.GaptoClassLeader = i.GaptoLeader.Value - opponentsLeaderGap.Value;
                    }
                }

                if (playerClassOpponent != null)
                {
                    if (playerClassOpponent.CurrentLapHighPrecision != null)
                    {
                        if (i.CurrentLapHighPrecision != null && i != playerClassOpponent)
                        {
                            // Example: car 7.3 and class reference 8.9 give -1.6, which truncates
                            // to -1 and negates to 1 lap down.
                            i.LapsToClassLeader = -(int)(i.CurrentLapHighPrecision - playerClassOpponent.CurrentLapHighPrecision);
                        }
                    }
                }

                if (i.IsCarInPit)
                {
                    // Being in the pit box implies being in the pit lane. Only this direction is
                    // set.
                    i.IsCarInPitLane = true;
                }
                // Records whether the game supplied a pit count. If it did, pit entries below do
                // not increase the count.
                var carInPits = i.PitCount != null;
                i.PitCount = i.PitCount ?? i.LastData?.PitCount ?? 0;
                i.PitLastDuration = i.LastData?.PitLastDuration;

                // A car counts as in the pits for pit-out purposes before it finishes its first
                // lap, or when in the pit box, pit lane or garage.
                var carInPitsThisTime = i.CurrentLapHighPrecision < 1 || i.IsCarInPit || i.IsCarInPitLane || i.IsCarInGarage == true;

                i.PitEnterAtLap = i.LastData?.PitEnterAtLap;
                i.PitEnterAtTime = i.LastData?.PitEnterAtTime;
                // The pit-out time is carried over. Only when no earlier value exists and the car
                // is in the pits now is it set to this frame.
                i.PitOutAtTime = i.LastData?.PitOutAtTime ?? (carInPitsThisTime ? Now : (DateTime?)null);
                i.PitOutAtLap = i.LastData?.PitOutAtLap;

                if (i.PitOutAtLap == null && carInPitsThisTime)
                {
                    if (i.CurrentLapHighPrecision < 1)
                    {
                        // A car still on its first lap is given pit-out lap 0.
                        i.PitOutAtLap = 0;
                    }
                    else
                    {
                        i.PitOutAtLap = i.CurrentLapHighPrecision;
                    }
                }

                i.PitOutSince = (i.PitOutAtTime == null ? null : (Now - i.PitOutAtTime.Value));

                if (i.LastData != null)
                {
                    if (i.LastData.CurrentLapHighPrecision != null)
                    {
                        if (i.CurrentLapHighPrecision != null)
                        {
                            // When lap progress falls by more than half a lap, the pit-out lap is
                            // moved back by one to stay in step.
                            if (i.CurrentLapHighPrecision < i.LastData.CurrentLapHighPrecision - 0.5)
                            {
                                i.PitOutAtLap = i.PitOutAtLap - 1;
                            }
                        }

                    }
                }

                if (i.IsCarInPitLane)
                {
                    if (i.Speed < 1)
                    {
                        // The start of a standstill is kept from the previous frame. It is copied
                        // only while the car is stopped (speed below 1) in the pit lane.
                        i.StandingStillInPitLaneSince = i.LastData?.StandingStillInPitLaneSince ?? Now;
                    }
                }
                // A standstill longer than 2 seconds marks the car as stopped in the pit lane.
                if ((Now - (i.StandingStillInPitLaneSince ?? Now)).TotalSeconds > 2)
                {
                    i.StandingStillInPitLane = true;
                }


                // Entering the pit box records the time and lap progress at entry.
                if (i.LastData != null && !i.LastData.IsCarInPit && i.IsCarInPit)
                {
                    i.PitEnterAtTime = Now;
                    i.PitEnterAtLap = i.CurrentLapHighPrecision;
                    if (!carInPits)
                    {
                        i.PitCount = i.PitCount + 1;
                    }
                }
                else if (i.LastData != null && i.LastData.IsCarInPit && !i.IsCarInPit)
                {
                    i.PitOutAtTime = Now;
                    i.PitOutAtLap = i.CurrentLapHighPrecision;
                    // Leaving the pit box records the exit and the stop's duration, which is null
                    // if no entry time is known.
                    i.PitLastDuration = (i.PitEnterAtTime == null ||   i.PitOutAtTime == null) ? (TimeSpan?)null : (i.PitOutAtTime.Value - i.PitEnterAtTime.Value);
                }
                else if (i.LastData != null && i.LastData.StandingStillInPitLane && !i.StandingStillInPitLane && !i.IsCarInPit)
                {
                    // Moving off after a pit-lane standstill counts as a pit exit. This applies
                    // only if no pit-out lap exists or the recorded one is more than a lap away.
                    if (i.PitOutAtLap == null || (i.CurrentLapHighPrecision != null && Math.Abs(i.PitOutAtLap.Value - i.CurrentLapHighPrecision.Value) > 1))
                    {
                        i.PitOutAtTime = Now;
                        i.PitOutAtLap = i.CurrentLapHighPrecision;
                    }
                }

                if (i.IsCarInPit)
                {
                    if (i.PitEnterAtTime != null)
                    {
                        // While in the box, the duration keeps growing from the entry time.
                        i.PitLastDuration = (Now - i.PitEnterAtTime.Value);
                    }
                }

                if (i.PitOutAtLap != null)
                {
                    if (i.CurrentLapHighPrecision != null)
                    {
                        var calc = (i.CurrentLapHighPrecision - i.PitOutAtLap);
                        if (calc < 0)
                        {
                            // A pit-out lap ahead of current progress is pulled back to the
                            // current progress.
                            i.PitOutAtLap = i.CurrentLapHighPrecision.Value;
                        }
                    }
                }

                i.PitOutLapsDoneSince = (i.CurrentLapHighPrecision - i.PitOutAtLap);
                if (i.PitOutLapsDoneSince != null)
                {
                    // Example: 12.347 - 10.2 = 2.147, stored as 2.15.
                    i.PitOutLapsDoneSince = Math.Round(i.PitOutLapsDoneSince.Value, 2);
                }
                if (i.PitOutAtLap != null)
                {
                    if (i.PitOutLapsDoneSince != null)
                    {
                        if (i.CurrentLapHighPrecision != null)
                        {
                            // Out lap means out on track, past lap 1 or with the field past lap 2,
                            // and within one lap of the rounded pit-out lap. Example: pit-out 10.2
                            // rounds to 10; progress 10.6 is an out lap, 11.1 is not.
                            i.IsOutLap = !i.IsCarInPit && (i.IsCarInGarage != true) && (!i.IsCarInPitLane) && (i.CurrentLapHighPrecision.Value > 1 || opponentsCurrentLap > 2) && Math.Abs(Math.Round(i.PitOutAtLap.Value) - i.CurrentLapHighPrecision.Value) < 1;
                        }
                    }

                }

                // When the game gives no sector, it is taken from the current lap's sector times.
                i.CurrentSector = i.CurrentSector ?? i.CurrentLapSectorTimes?.GetNextSector(1);

                // Split deltas stay as in the previous frame unless the sector changed below.
                i.SplitDeltaSelf = i.LastData?.SplitDeltaSelf;
                i.SplitDeltaBestLapOpponent = i.LastData?.SplitDeltaBestLapOpponent;

                if (i.BestSectorSplits != null)
                {
                    // Adds this car's best splits to the overall session bests and, for the
                    // player's class, to the class bests.
                    AddBestSplits(Opponents, BestSessionSectorTimes, i);
                    if (PlayerOpponent != null)
                    {
                        if (i.CarClass == PlayerOpponent?.CarClass)
                        {
                            AddBestSplits(Opponents, BestSessionSectorTimes_PlayerClass, i);
                        }
                    }
                }

                var currentSectorIndex = i.LastData?.CurrentSector;
                if (currentSectorIndex != null && i.CurrentSector != null)
                {
                    var sectorIndex = i.CurrentSector ?? 0;
                    if (i.CurrentSector != currentSectorIndex)
                    {
                        i.SplitDeltaSelf = null;
                        // Entering sector 1 means a lap was just completed, so the whole last lap
                        // is compared with the best lap from the previous frame.
                        if (sectorIndex == 1 && (i.LastLapTime > TimeSpan.Zero && i.LastData.BestLapTime > TimeSpan.Zero))
                        {
                            i.SplitDeltaSelf = Math.Round((i.LastLapTime - i.LastData.BestLapTime).TotalSeconds, 3);
                        }
                        else
                        {
                            // Otherwise the sector just completed (the previous frame's index) is
                            // compared with the same sector of the car's own best lap.
                            var currentLapSectorSplit = i.CurrentLapSectorTimes?.GetSectorTime(currentSectorIndex.Value);
                            var referenceSectorSplit = i.LastData.BestLapSectorTimes?.GetSectorTime(currentSectorIndex.Value);
                            if (currentLapSectorSplit != null && referenceSectorSplit != null)
                            {
                                i.SplitDeltaSelf = Math.Round((currentLapSectorSplit.Value - referenceSectorSplit.Value).TotalSeconds, 3);
                            }
                        }

                        i.SplitDeltaBestLapOpponent = null;
                        // The best-lap car's previous-frame data is used, so the reference is its
                        // best lap before this frame's update.
                        if (BestLapOpponent?.LastData != null)
                        {
                            if (sectorIndex == 1 && (i.LastLapTime > TimeSpan.Zero && BestLapOpponent.LastData.BestLapTime > TimeSpan.Zero))
                            {
                                i.SplitDeltaBestLapOpponent = Math.Round((i.LastLapTime - BestLapOpponent.LastData.BestLapTime).TotalSeconds, 3);
                            }
                            else
                            {
                                var currentLapSectorSplit = i.CurrentLapSectorTimes?.GetSectorTime(currentSectorIndex.Value);
                                var referenceSectorSplit = BestLapOpponent.LastData.BestLapSectorTimes?.GetSectorTime(currentSectorIndex.Value);
                                if (currentLapSectorSplit != null && referenceSectorSplit != null)
                                {
                                    i.SplitDeltaBestLapOpponent = Math.Round((currentLapSectorSplit.Value - referenceSectorSplit.Value).TotalSeconds, 3);
                                }
                            }
                        }
                    }
                }
            }
            // Sectors ordered by key, one best split per sector.
            data.NewData.BestSessionSplits = BestSessionSectorTimes.OrderBy(i => i.Key).Select(i => i.Value).ToList();
            data.NewData.BestSessionSplitsPlayerClass = BestSessionSectorTimes_PlayerClass.OrderBy(i => i.Key).Select(i => i.Value).ToList();
            // Once more than one class has been seen, this flag stays true until a frame starts
            // without previous data.
            data.NewData.HasMultipleClassOpponents = (data.OldData?.HasMultipleClassOpponents ?? false) || opponentsCountPerClass.Count > 1;
            if (playerClassOpponent != null)
            {
                // The class reference car does not keep a gap to itself.
                playerClassOpponent.GaptoClassLeader = null;
            }

            ComputeOpponentsSpotterAngleAndDistance(Opponents, PlayerOpponent);
            if (PlayerOpponent != null && PlayerOpponent.BestLapTime > TimeSpan.Zero)
            {
                // When no car has a best lap but the player does, the player becomes the
                // reference.
                BestLapOpponent = BestLapOpponent ?? PlayerOpponent;
                BestLapOpponentSameClass = BestLapOpponentSameClass ?? PlayerOpponent;
            }

            data.NewData.BestLapOpponent = BestLapOpponent;
            data.NewData.BestLapSameClassOpponent = BestLapOpponentSameClass;

            if (data.NewData.BestLapOpponent != null)
            {
                // Position in the list as given, not the race position.
                data.NewData.BestLapOpponentPosition = Opponents.IndexOf(data.NewData.BestLapOpponent);
            }
            if (data.NewData.BestLapSameClassOpponent != null)
            {
                data.NewData.BestLapOpponentSameClassPosition = Opponents.IndexOf(data.NewData.BestLapSameClassOpponent);
            }
        }
        /// <summary>
        /// Turns each car's world coordinates into a point relative to the player and rotated into
        /// the player's heading. It also gives the distance and the angle from straight ahead. Only
        /// coordinates 0 and 2 are used, so index 1 plays no part.
        /// </summary>
        private void ComputeOpponentsSpotterAngleAndDistance(List<Opponent> Opponents, Opponent player)
        {
            if (player == null || player.Coordinates == null)
            {
                return;
            }
            // Rotating by the negative yaw around the player lines other cars up with the player's
            // heading.
            var PlayerViewRotation = new System.Windows.Media.RotateTransform()
            {
                Angle = -NewData.OrientationYawWorld,
                CenterX = player.Coordinates[0],
                CenterY = player.Coordinates[2]
            };

            foreach (var i in Opponents.Where(i => i.Coordinates != null))
            {

                var coords = PlayerViewRotation.Transform(new System.Windows.Point(i.Coordinates[0], i.Coordinates[2]));

                if (!i.IsPlayer)
                {
                    // Offset from the player after rotation, as player minus car on both axes.
                    i.RelativeCoordinatesToPlayer = new PointF((float)(player.Coordinates[0] - coords.X), (float)(player.Coordinates[2] - coords.Y));

                    Vector v1 = new Vector(i.RelativeCoordinatesToPlayer.Value.X, i.RelativeCoordinatesToPlayer.Value.Y);
                    // (0, -1) is the reference direction that angles are measured from.
                    Vector forwardVector = new Vector(0, -1);

                    i.RelativeVectorLengthToPlayer = v1.Length;

                    // A car at exactly the player's position gets a length of 0 and no angle.
                    if (v1.Length > 0)
                    {
                        i.RelativeVectorAngleToPlayer = GameManagerBaseMaths.NormalizeAngle(Vector.AngleBetween(forwardVector, v1));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the smallest split per sector key in the given dictionary. Because the test is
        /// strictly greater, a tie keeps the car added first. OpponentIndex is the car's index in
        /// the list.
        /// </summary>
        private static void AddBestSplits(List<Opponent> Opponents, Dictionary<int, BestOpponentSplit> BestOverallSectorTimes, Opponent i)
        {
            foreach (var sector in i.BestSectorSplits.Data)
            {
                var val = i.BestSectorSplits.GetSectorSplit(sector.Key);
                if (val != null)
                {
                    var bestOverall = BestOverallSectorTimes.GetValueOrDefault(sector.Key, (BestOpponentSplit)null);
                    if (bestOverall == null || bestOverall.SplitTime > val.Value)
                    {
                        BestOverallSectorTimes[sector.Key] = new BestOpponentSplit()
                        {
                            Opponent = i,
                            SplitTime = val.Value,
                            OpponentIndex = Opponents.IndexOf(i),
                            OpponentId = i.Id,
                            SectorIndex = sector.Key
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Limits delta sampling to once per 0.2 s of game time. The mark still advances when the
        /// mode is not MicroSectors, and a game time that starts again below it resets it.
        /// </summary>
        private bool ShouldUpdateMicroSectorDelta()
        {
            var shouldUpdate = false;
            if ((this.NewData.GuessedElaspedGameTime - this.lastDeltaUpdate).TotalSeconds >= 0.2 || this.NewData.GuessedElaspedGameTime < this.lastDeltaUpdate)
            {
                this.lastDeltaUpdate = this.NewData.GuessedElaspedGameTime;
                shouldUpdate = true;
            }

            return shouldUpdate && this.SimhubGapMode == SimhubGapMode.MicroSectors;
        }

        /// <summary>
        /// Starts from the session best lap on the frame. Any positive car best lap below it
        /// replaces it, or any positive one at all when the session best is 0. Example: session
        /// 92.0 s and a car at 91.5 s give 91.5.
        /// </summary>
        private double GetReferenceBestLapTime(List<Opponent> Opponents)
        {
            double bestlaptime = NewData.BestLapTime.TotalSeconds;
            var opps = Opponents.Where(i => i.BestLapTime > TimeSpan.Zero && (i.BestLapTime.TotalSeconds < bestlaptime || bestlaptime == 0));
            if (opps.Any())
            {
                bestlaptime = opps.Min(i => i.BestLapTime.TotalSeconds);
            }

            return bestlaptime;
        }

        /// <summary>
        /// Best splits carry over from the previous frame and then take in the last lap's and best
        /// lap's sectors. Without a previous-frame link, such as after a session change, they start
        /// empty.
        /// </summary>
        private void UpdateSectorsData(Opponent i)
        {
            i.BestSectorSplits = i.LastData?.BestSectorSplits ?? new SectorSplits();

            UpdateBestSectortimes(i, i.LastLapSectorTimes);
            UpdateBestSectortimes(i, i.BestLapSectorTimes);
        }

        /// <summary>
        /// For each sector with a value, the stored split is replaced only by a strictly smaller
        /// one. A missing times object leaves the splits unchanged.
        /// </summary>
        private static void UpdateBestSectortimes(Opponent i, SectorTimes times)
        {
            if (times == null)
            {
                return;
            }

            foreach (var sector in times.Data)
            {
                var time = times.GetSectorSplit(sector.Key);

                if (time == null)
                {
                    continue;
                }

                var alreadySetSplit = i.BestSectorSplits.GetSectorSplit(sector.Key);
                if (alreadySetSplit == null || alreadySetSplit.Value > time.Value)
                {
                    i.BestSectorSplits.SetSplit(sector.Key, time);
                }
            }
        }

    }
}
