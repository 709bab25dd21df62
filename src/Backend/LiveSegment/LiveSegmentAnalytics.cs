/*
 * Builds and sends one analytics event about live segments, collecting route, training type,
 * segment counts and connection status as named parameters on a collector created from the event
 * manager. Each With method writes one parameter into that shared collector and returns the same
 * instance, so the calls can be chained. WithTrainingType also decides whether the event may be
 * sent at all. SendAsync is the last call: it sends only when the collector holds more than two
 * parameters and the last training type set was Training or TimeTrial; otherwise it only writes a
 * debug log line.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Analytics;
using PeldaRia.Logging;

namespace Sydenor.Backend.LiveSegment
{
    public class LiveSegmentAnalytics
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public const string EventName = "live_segment_activity_event";
        public const string RouteIdParamName = "route_id";
        public const string TrainingTypeParamName = "training_type";
        public const string SegmentsCountParamName = "segments_count";
        public const string CompletedSegmentsCount = "completed_segments_count";
        public const string StravaSubscriptionStatus = "strava_subscription_status";

        /// <summary>
        /// Values written for the strava_subscription_status parameter, chosen by ConvertStatus.
        /// </summary>
        internal const string StravaConnectionStatusAnalyticFreeValue = "Free";
        internal const string StravaConnectionStatusAnalyticPremiumValue = "Premium";
        internal const string StravaConnectionStatusAnalyticNoneValue = "None";
        internal const string StravaConnectionStatusAnalyticUnknownValue = "Unknown";

        private readonly IAnalyticEventDataCollector eventDataCollector;
        /// <summary>
        /// Stays false until WithTrainingType sees an allowed type; a later call with any other
        /// type sets it back to false.
        /// </summary>
        private bool canBeSent;
        
        public LiveSegmentAnalytics(IAnalyticEventManager analyticEventManager)
        {
            // A null collector returned by the manager raises ArgumentNullException here, so later
            // calls use eventDataCollector without checks.
            eventDataCollector = analyticEventManager.CreateEventDataCollector(EventName) ?? throw new ArgumentNullException(nameof(analyticEventManager));
            canBeSent = false;
        }

        public LiveSegmentAnalytics WithRoute(int routeId)
        {
            eventDataCollector.WithParameterValue(RouteIdParamName, routeId);
            return this;
        }

        public LiveSegmentAnalytics WithTrainingType(AnalyticTrainingType tt)
        {
            eventDataCollector.WithParameterValue(TrainingTypeParamName, TrainingAnalytics.ConvertType(tt));
            canBeSent = IsAllowedTrainingType(tt);
            return this;
        }

        public LiveSegmentAnalytics WithSegmentsCount(int count)
        {
            eventDataCollector.WithParameterValue(SegmentsCountParamName, count);
            return this;
        }

        public LiveSegmentAnalytics WithCompletedCount(int count)
        {
            eventDataCollector.WithParameterValue(CompletedSegmentsCount, count);
            return this;
        }

        public LiveSegmentAnalytics WithStravaStatus(LiveSegmentConnectionType connectionType)
        {
            eventDataCollector.WithParameterValue(StravaSubscriptionStatus, ConvertStatus(connectionType));
            return this;
        }

        /// <summary>
        /// Common maps to Free, Premium to Premium and None to None; any other value, such as
        /// Error, gives Unknown.
        /// </summary>
        public static string ConvertStatus(LiveSegmentConnectionType status)
        {
            switch (status)
            {
                case LiveSegmentConnectionType.Common:
                    return StravaConnectionStatusAnalyticFreeValue;
                case LiveSegmentConnectionType.Premium:
                    return StravaConnectionStatusAnalyticPremiumValue;
                case LiveSegmentConnectionType.None:
                    return StravaConnectionStatusAnalyticNoneValue;
                default:
                    return StravaConnectionStatusAnalyticUnknownValue;
            }
        }
        
        public LiveSegmentAnalytics WithTraining(IAnalyticTraining training)
        {
            var analyticsData = training.GetAnalyticsData();
            // Adds two parameters, and the send permission is decided by the training's own type.
            WithTrainingType(analyticsData.TrainingType).WithRoute(analyticsData.RouteId);
            return this;
        }

        public async Task SendAsync()
        {
            // A failed check throws nothing, so callers cannot tell a skipped event from a sent
            // one except through the debug log.
            if (eventDataCollector.ParamsCount > 2 && canBeSent)
            {
                await eventDataCollector.SendAsync();
            }
            else
            {
                Log.Debug("Analytics event: " + EventName + " can not be sent, it is empty or its training type is not allowed.");
            }
        }

        private static bool IsAllowedTrainingType(AnalyticTrainingType tt)
        {
            return tt == AnalyticTrainingType.Training || tt == AnalyticTrainingType.TimeTrial;
        }
    }
}
