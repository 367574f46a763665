/*
 * Declares three enums; only EventType has members, with EnteringReplay 0 and ExitingReplay 1.
 */
namespace AiRAPI.Data.Enums
{
    public enum SessionType
    {
    }

    public enum SessionEventType
    {
    }

    public enum EventType
    {
        EnteringReplay,
        ExitingReplay,
    }
}
