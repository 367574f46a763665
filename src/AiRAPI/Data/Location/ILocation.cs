/*
 * Declares location interfaces; ISector exposes a byte Index and a float Location.
 */
namespace AiRAPI.Data.Location
{
    public interface ISector
    {
        byte Index { get; }
        float Location { get; }
    }

    public interface ITrack
    {
    }

    public interface IWeather
    {
    }
}
