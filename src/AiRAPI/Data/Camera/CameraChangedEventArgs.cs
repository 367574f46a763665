/*
 * Event data that carries the camera group in effect before a change and the one in effect after
 * it.
 */
using System;

namespace AiRAPI.Data.Camera
{
    public sealed class CameraChangedEventArgs : EventArgs
    {
        public ICameraGroup OldCameraGroup { get; }
        public ICameraGroup NewCameraGroup { get; }

        public CameraChangedEventArgs(ICameraGroup oldCameraGroup, ICameraGroup newCameraGroup)
        {
            OldCameraGroup = oldCameraGroup;
            NewCameraGroup = newCameraGroup;
        }
    }
}
