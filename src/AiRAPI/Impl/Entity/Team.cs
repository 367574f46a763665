/*
 * Team adds no state of its own, and its equality with another ITeam is decided entirely by the
 * base Entity comparison.
 */
using System;

using AiRAPI.Data.Entity;

namespace AiRAPI.Impl.Entity
{
    internal sealed class Team : Entity, 
        ITeam
    {
        #region IEquatable<ITeam> Members

        public bool Equals(ITeam other) => base.Equals(other);

        #endregion // IEquatable<ITeam> Members
    }
}
