/*
 * A mutable record of one skip: its training time, its workout time and its duration.
 */
namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalSkip
    {
        public double TrainingTime  { get; set; }
        public double WorkoutTime { get; set; }
        public double Duration { get; set; }
    }
}
