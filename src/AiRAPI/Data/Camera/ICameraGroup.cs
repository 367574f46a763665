/*
 * Declares ICameraGroup, an empty interface that asks nothing of implementers.
 */
namespace AiRAPI.Data.Camera
{
    public interface ICameraGroup
    {
    }
}
