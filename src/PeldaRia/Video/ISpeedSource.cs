/*
 * Supplies a single float speed value.
 */
namespace PeldaRia.Video
{
    public interface ISpeedSource
    {
        float Speed { get; }
    }
}
