/*
 * Holds a sector's byte index and float location, each set through the inherited SetProperty;
 * sectors order by index alone.
 */
using System;

using AiRAPI.Data.Location;
using GameTelemetering.GameLogic.irsdk.MVVM;

namespace AiRAPI.Impl.Location
{
    internal sealed class Sector : BindableBase, ISector, IEquatable<ISector>, IComparable<ISector>
    {
        private byte _index;
        private float _location = 0;

        public byte Index { get => _index; internal set => SetProperty(ref _index, value); }
        public float Location { get => _location; internal set => SetProperty(ref _location, value); }

        /// <summary>
        /// Locations match within 1e-05, so 0.25 and 0.250004 are equal, while CompareTo ignores
        /// location entirely.
        /// </summary>
        public bool Equals(ISector other) => other != null && _index == other.Index && Math.Abs(_location - other.Location) < 1e-05;
        public int CompareTo(ISector other) => _index.CompareTo(other.Index);
    }
}
