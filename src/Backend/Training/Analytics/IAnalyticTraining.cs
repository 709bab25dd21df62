/*
 * Supplies a training's analytics data, its analytics type and its moving time.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public interface IAnalyticTraining
    {
        MainTrainingActivityAnalyticsData GetAnalyticsData();
        AnalyticTrainingType GetAnalyticTrainingType();
        double MovingTime { get; }
    }
}
