/*
 * Base class for free-ride trainings of a single FreeRideRider, set up with an activity phase and
 * an optional title. It labels the activity data builder with that title, the phase and the
 * FreeRide type. It drives trainer resistance only in the warm-up and cool-down phases and reports
 * that distance should not be updated.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.FreeRide
{
    public abstract class FreeRideTraining : BaseTraining<FreeRideRider, IRider>
    {
        private const string DefaultActivityName = "Free Ride";

        private readonly string activityName;
        private readonly ActivityPhase activityType;

        protected FreeRideTraining(FreeRideRider rider, Guid trainingSessionId, ActivityPhase type, string name)
            : base(rider, trainingSessionId)
        {
            activityType = type;
            activityName = name;
        }

        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var builder = base.SetUpActivityDataBuilder();
            if (builder == null)
            {
                // A null base builder is passed through rather than configured.
                return null;
            }

            // A null name falls back to "Free Ride".
            builder.SetTitle(activityName ?? DefaultActivityName)
                .SetActivityPhase(activityType)
                .SetActivityType(ActivityTrainingType.FreeRide);
            return builder;
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            // The Normal phase throws NotImplementedException. Warm-up and cool-down request a
            // flattened slope with a fixed 0.01f argument. Any other phase returns false without
            // touching the controller.
            switch (activityType)
            {
                case ActivityPhase.Normal:
                    throw new NotImplementedException();
                case ActivityPhase.Warmup:
                case ActivityPhase.Cooldown:
                    return controller.SetTargetSlope(MainRider.PhysicalModel, 0.01f, 0, flattenSlope: true);
                default:
                    return false;
            }
        }

        protected override bool ShouldUpdateDistance()
        {
            // Returns false for every phase.
            return false;
        }
    }
}
