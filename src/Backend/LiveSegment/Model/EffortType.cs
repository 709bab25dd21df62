/*
 * Labels a segment effort as Kom, Qom, Pr or Unknown.
 */
namespace Sydenor.Backend.LiveSegment.Model
{
    public enum EffortType
    {
        Kom,
        Qom,
        Pr,
        Unknown
    }
}
