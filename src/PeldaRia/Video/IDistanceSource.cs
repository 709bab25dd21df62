/*
 * Supplies lap and route distances as floats.
 */
namespace PeldaRia.Video
{
    public interface IDistanceSource
    {
        float LapDistance { get; }
        float RouteDistance { get; }
    }
}
