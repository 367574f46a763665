/*
 * Holds one pit stop record: the lap number, the stop time and the time spent in the pit lane.
 * Each setter is internal, so only this assembly can change a value, and every write goes through
 * the SetProperty method inherited from BindableBase.
 */
using AiRAPI.Data.Entity;

using GameTelemetering.GameLogic.irsdk.MVVM;

namespace AiRAPI.Impl.Entity
{
    internal sealed class PitStop : BindableBase,
        IPitStop
    {
        #region Fields

        private int _lapNumber;
        private double _pitStopTime;
        private double _pitLaneTime;

        #endregion // Fields

        #region Properties

        public int LapNumber
        {
            get => _lapNumber;
            internal set => SetProperty(ref _lapNumber, value);
        }
        public double PitStopTime
        {
            get => _pitStopTime;
            internal set => SetProperty(ref _pitStopTime, value);
        }
        public double PitLaneTime
        {
            get => _pitLaneTime;
            internal set => SetProperty(ref _pitLaneTime, value);
        }

        #endregion // Properties
    }
}
