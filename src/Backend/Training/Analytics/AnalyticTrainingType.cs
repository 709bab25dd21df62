/*
 * Training categories reported to analytics, Workout being the zero default.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public enum AnalyticTrainingType
    {
        Workout,
        FtpTest,
        GroupRide,
        InstantRide,
        Race,
        TimeTrial,
        Training,
        FreeRide,
    }
}
