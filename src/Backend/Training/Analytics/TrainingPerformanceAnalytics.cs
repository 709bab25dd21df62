/*
 * Builds and sends one "activity_performance_event". It links the event to the training's activity
 * id and records time spent in each frame-rate band. The With… methods add parameters and return
 * the same instance so calls can be chained before SendAsync. Null inputs are skipped without
 * adding anything.
 */
using System;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.Backend.Training.Analytics
{
    public class TrainingPerformanceAnalytics
    {
        private const string EventName = "activity_performance_event";
        private const string ActivityIdParamName = "activity_id";
        private const string FpsFrom0To10Duration = "fps_0_10_duration";
        private const string FpsFrom10To20Duration = "fps_10_20_duration";
        private const string FpsFrom20To25Duration = "fps_20_25_duration";
        private const string FpsFrom25To30Duration = "fps_25_30_duration";
        private const string FpsFrom30ToInfDuration = "fps_30_inf_duration";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IAnalyticEventDataCollector eventDataCollector;

        public TrainingPerformanceAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // A null manager throws ArgumentNullException, so an instance always has a collector.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector(EventName) ??
                                 throw new ArgumentNullException(nameof(analyticEventManager));
        }

        public async Task SendAsync()
        {
            // If neither With… method has added a parameter, no event is sent and only a warning
            // is logged.
            if (eventDataCollector.ParamsCount > 0)
            {
                await eventDataCollector.SendAsync();
            }
            else
            {
                Log.Warn(
                    $"Analytics event: {EventName} can not be sent since it contains any data.");
            }
        }

        public TrainingPerformanceAnalytics WithTraining(IAnalyticTraining training)
        {
            // A null training or null analytics data leaves the event without "activity_id".
            var activityAnalyticData = training?.GetAnalyticsData();
            if (activityAnalyticData == null)
            {
                return this;
            }
            // Uses the same key and id string as TrainingAnalytics, which ties the performance
            // event to that training's record event.
            eventDataCollector.WithParameterValue(ActivityIdParamName, activityAnalyticData.AnalyticActivityId.ToString());

            return this;
        }

        public TrainingPerformanceAnalytics WithFpsData(TrainingAnalyticsFpsData fpsData)
        {
            if (fpsData == null)
            {
                return this;
            }
            
            // Each band's duration goes through VTMath.RountToInt before being sent.
            eventDataCollector.WithParameterValue(FpsFrom0To10Duration, VTMath.RountToInt(fpsData.From0To10Duration))
                              .WithParameterValue(FpsFrom10To20Duration, VTMath.RountToInt(fpsData.From10To20Duration))
                              .WithParameterValue(FpsFrom20To25Duration, VTMath.RountToInt(fpsData.From20To25Duration))
                              .WithParameterValue(FpsFrom25To30Duration, VTMath.RountToInt(fpsData.From25To30Duration))
                              .WithParameterValue(FpsFrom30ToInfDuration, VTMath.RountToInt(fpsData.From30ToInfDuration));

            return this;
        }
    }
}
