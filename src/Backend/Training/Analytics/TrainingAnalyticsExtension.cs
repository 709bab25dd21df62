/*
 * Computes the completion percentage sent with training analytics. Workouts use time ratios and
 * all other types use distance ratios. The result is rounded to two decimals and clamped to 0–100.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;

namespace Sydenor.Backend.Training.Analytics
{
    public static class TrainingAnalyticsExtension
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        public static double GetCompletePercent(this MainTrainingActivityAnalyticsData data)
        {
            if (data == null)
            {
                return 0;
            }

            if (data.TrainingType == AnalyticTrainingType.Workout)
            {
                Log.Info($"Calculating completion percentage of workout - " +
                              $"[Time: {data.Time}, WorkedTime: {data.WorkedTime}]");

                // Workout example: Time 1800 and WorkedTime 2400 give 75. A WorkedTime of 0
                // returns 0 rather than dividing.
                return data.WorkedTime != 0
                           ? VTMath.Clamp(Math.Round(data.Time / data.WorkedTime * 100, 2), 0, 100)
                           : 0;
            }

            Log.Info($"Calculating completion percentage of route ride - " +
                          $"[Distance: {data.Distance}, Route Length: {data.RouteLength}]");

            // Route example: Distance 12.5 and RouteLength 20 give 62.5. A result above 100, as
            // when Distance exceeds RouteLength, is clamped to 100.
            return data.RouteLength != 0
                       ? VTMath.Clamp(Math.Round(data.Distance / data.RouteLength * 100, 2), 0, 100)
                       : 0;
        }
    }
}
