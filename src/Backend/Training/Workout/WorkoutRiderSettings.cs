/*
 * Route rider settings that also carry the workout data to ride.
 */
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training.Workout
{
    public class WorkoutRiderSettings : BaseRouteRiderSettings
    {
        public WorkoutData WorkoutData;
    }
}
