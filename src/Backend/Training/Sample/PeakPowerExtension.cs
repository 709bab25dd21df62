/*
 * Maps each stats time span to its length in seconds, which also serves as the sample count of the
 * matching moving-average window.
 */
namespace Sydenor.Backend.Training.Sample
{
    public static class PeakPowerExtension
    {
        public static int DurationInSeconds(this ValuesBufferStatsTimeSpan thiz)
        {
            switch (thiz)
            {
                case ValuesBufferStatsTimeSpan.TimeSpan5Seconds:
                    return 5;
                case ValuesBufferStatsTimeSpan.TimeSpan30Seconds:
                    return 30;
                case ValuesBufferStatsTimeSpan.TimeSpan1Minute:
                    return 1 * 60;
                case ValuesBufferStatsTimeSpan.TimeSpan5Minutes:
                    return 5 * 60;
                case ValuesBufferStatsTimeSpan.TimeSpan20Minutes:
                    return 20 * 60;
                default:
                    // Unlisted spans map to 0, which matches no window in the default power
                    // config.
                    return 0;
            }
        }
    }
}
