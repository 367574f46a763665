/*
 * Holds the camera group number and replay flag as plain settable values.
 */
namespace GameTelemetering.GameLogic.irsdk.Impl.Camera
{
    /// <summary>
    /// 当前镜头组和是否在回放中
    /// </summary>
    internal class CameraManager
    {
        public int CurrentGroupId { get; set; }

        public bool IsInReplay { get; set; }
    }
}
