/*
 * Time windows for buffer statistics, five seconds up to twenty minutes.
 */
namespace Sydenor.Backend.Training.Sample
{
    public enum ValuesBufferStatsTimeSpan
    {
        TimeSpan5Seconds,
        TimeSpan30Seconds,
        TimeSpan1Minute,
        TimeSpan5Minutes,
        TimeSpan20Minutes
    }
}
