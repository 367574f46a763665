/*
 * Event data that carries the entity followed before a change and the entity followed after it.
 */
using System;

using AiRAPI.Data.Entity;

namespace AiRAPI.Data.Camera
{
    public sealed class FollowerChangedEventArgs : EventArgs
    {
        public IEntity OldEntity { get; }
        public IEntity NewEntity { get; }

        public FollowerChangedEventArgs(IEntity oldEntity, IEntity newEntity)
        {
            OldEntity = oldEntity;
            NewEntity = newEntity;
        }
    }
}
