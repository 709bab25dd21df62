/*
 * Carries one training's numbers for analytics: rider, route, ids, timings, distance and type.
 * GetCompletePercent and TrainingAnalytics read these fields.
 */
using System;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.Analytics
{
    public class MainTrainingActivityAnalyticsData
    {
        public IRider UserRider { get; set; }
        /// <summary>
        /// Denominator for the completion percent of route rides; 0 gives 0 %.
        /// </summary>
        public double RouteLength { get; set; }
        public int RouteId { get; set; }
        public int? EventId { get; set; }
        public int? InstantRideId { get; set; }
        public double DelayedStart { get; set; }
        public double Time { get; set; }
        public double TotalPauseTime { get; set; }
        /// <summary>
        /// Denominator for the workout completion percent, with Time as the numerator.
        /// </summary>
        public double WorkedTime { get; set; }
        public double Distance { get; set; }
        public AnalyticTrainingType TrainingType { get; set; }
        public int? WorkoutId { get; set; }
        /// <summary>
        /// TrainingAnalytics raises negative values to 0 before sending, as it does for
        /// VirtualRiderCount.
        /// </summary>
        public int GhostRiderCount { get; set; }
        public int VirtualRiderCount { get; set; }
        public Guid AnalyticActivityId { get; set; }
        public bool PersonalBestEnabled { get; set; }
        public double RealityLevel { get; set; }
	}
}
