/*
 * Declares entity interfaces; ITeam makes implementers supply Equals(ITeam), and IPitStop exposes
 * read-only lap and time values.
 */
using System;

namespace AiRAPI.Data.Entity
{
    public interface IEntity
    {
    }

    public interface ITeam : IEntity, IEquatable<ITeam>
    {
    }

    public interface IPitStop
    {
        int LapNumber { get; }
        double PitStopTime { get; }
        double PitLaneTime { get; }
    }
}
