/*
 * Builds the "activity_completed_context" analytics context for the activity-completed and
 * tutorial-ride-completed events by writing one parameter per fluent call into DataCollector.
 * Three kinds of entry point fill a full set at once. The training overloads cover the main phase.
 * The warm-up and cool-down overloads report their phase with zeroed reality, completion and rider
 * counts. The WorkoutTraining overload reuses the interface overload and then sets drafting, pin
 * teleport and multiplayer limitation. Numeric values pass through Round, and the completion and
 * power-availability values are also capped at 1.
 */
#nullable enable
using JetBrains.Annotations;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Training.Route;
using MPCommon.Messages;
using System;

namespace Sydenor.Backend.Training.Analytics
{
    [UsedImplicitly]
    public class ActivityCompletedAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "activity_completed_context";

        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            DataCollector.WithApplyFor("activity_completed")
                .WithApplyFor("tutorial_ride_completed");
        }

        public ActivityCompletedAnalyticsContextCollector WithAnalyticData(WorkoutTraining training)
        {
            // The cast makes the call bind to the IAnalyticTraining overload; without it, overload
            // resolution would pick this method again and recurse forever. Both limitation flags
            // are combined with a bitwise OR.
            return WithAnalyticData((IAnalyticTraining)training)
                .WithDrafting(false)
                .WithPinTeleportUsed(false)
                .WithMpLimitation(ConnectionLimitationStatus.OutgoingLimitation | ConnectionLimitationStatus.IncomingLimitation);
        }

        public ActivityCompletedAnalyticsContextCollector WithAnalyticData(IAnalyticTraining training)
        {
            // Elapsed time, reality level, completion and rider counts come from the analytics
            // snapshot, while moving time is read from the training itself. Drafting, pin teleport
            // and limitation are not set here.
            var data = training.GetAnalyticsData();
            return WithPhase(ActivityPhase.Normal)
                .WithElapsedTime(data.Time)
                .WithMovingTime(training.MovingTime)
                .WithRealityLevel(data.RealityLevel)
                .WithRouteCompletion(data.GetCompletePercent())
                .WithGhostRiderCount(data.GhostRiderCount)
                .WithVirtualRidersCount(data.VirtualRiderCount);
        }

        public ActivityCompletedAnalyticsContextCollector WithWarmUp(WarmupTraining warmUp)
        {
            // Warm-up reports fixed zeros for reality, completion and rider counts; only elapsed
            // and moving time come from the warm-up training.
            return WithPhase(ActivityPhase.Warmup)
                .WithDrafting(false)
                .WithElapsedTime(warmUp.Time)
                .WithMovingTime(warmUp.MovingTime)
                .WithRealityLevel(0.0)
                .WithRouteCompletion(0.0)
                .WithGhostRiderCount(0)
                .WithVirtualRidersCount(0)
                .WithPinTeleportUsed(false);
        }

        public ActivityCompletedAnalyticsContextCollector WithCoolDown(CooldownTraining cooldown)
        {
            // Writes the same zeroed set as WithWarmUp and differs only in the phase value.
            return WithPhase(ActivityPhase.Cooldown)
                .WithDrafting(false)
                .WithElapsedTime(cooldown.Time)
                .WithMovingTime(cooldown.MovingTime)
                .WithRealityLevel(0.0)
                .WithRouteCompletion(0.0)
                .WithGhostRiderCount(0)
                .WithVirtualRidersCount(0)
                .WithPinTeleportUsed(false);
        }

        public ActivityCompletedAnalyticsContextCollector WithPhase(ActivityPhase phase)
        {
            return WithPhase(Convert(phase));
        }

        public ActivityCompletedAnalyticsContextCollector WithElapsedTime(double elapsedTime)
        {
            DataCollector.WithParameterValue("elapsed_time_seconds", Round(elapsedTime));
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithMovingTime(double movingTime)
        {
            DataCollector.WithParameterValue("moving_time_seconds", Round(movingTime));
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithRouteCompletion(double? percent)
        {
            if (percent.HasValue)
            {
                // The percent is scaled to a fraction, rounded to four places and capped at 1. For
                // example, 87.654321 becomes 0.8765 and 104 becomes 1. A null percent writes
                // nothing, and values below zero are not clamped.
                DataCollector.WithParameterValue("route_completion", Math.Min(Round(percent.Value / 100d), 1d));
            }

            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithPowerAvailability(double powerAvailability)
        {
            // Unlike route completion, the value is not divided by 100, so it is taken to be a
            // fraction already; for example, 1.2 is written as 1.
            DataCollector.WithParameterValue("power_availability", Math.Min(Round(powerAvailability), 1d));
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithVideoDisplay(bool videoDisplay)
        {
            DataCollector.WithParameterValue("video_displayed", videoDisplay);
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithDrafting(bool drafting)
        {
            DataCollector.WithParameterValue("drafting", drafting);
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithGhostRiderCount(int count)
        {
            DataCollector.WithParameterValue("ghost_riders_count", count);
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithVirtualRidersCount(int count)
        {
            DataCollector.WithParameterValue("virtual_riders_count", count);
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithRealityLevel(double level)
        {
            DataCollector.WithParameterValue("reality_level", Round(level));
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithPinTeleportUsed(bool used)
        {
            DataCollector.WithParameterValue("pin_teleport_used", used);
            return this;
        }

        private ActivityCompletedAnalyticsContextCollector WithPhase(string phase)
        {
            DataCollector.WithParameterValue("phase", phase);
            return this;
        }

        public ActivityCompletedAnalyticsContextCollector WithMpLimitation(ConnectionLimitationStatus status)
        {
            // The enum is turned into its string form by the ToContextAnalyticsValue extension
            // before it is stored.
            return WithMpLimitation(status.ToContextAnalyticsValue());
        }

        private ActivityCompletedAnalyticsContextCollector WithMpLimitation(string limit)
        {
            DataCollector.WithParameterValue("mp_limitation", limit);
            return this;
        }

        /// <summary>
        /// Every phase other than Warmup and Cooldown, including Normal, is reported as "activity".
        /// </summary>
        private static string Convert(ActivityPhase phase)
        {
            switch (phase)
            {
                case ActivityPhase.Warmup:
                    return "warm_up";
                case ActivityPhase.Cooldown:
                    return "cool_down";
                default:
                    return "activity";
            }
        }

        private static double Round(double value)
        {
            // Rounds to four decimal places using Math.Round's default midpoint-to-even mode; for
            // example, 3.14159 becomes 3.1416.
            return Math.Round(value, 4);
        }
    }
}
