/*
 * Tile tabs, TrainingPlan as zero or Workout.
 */
namespace Sydenor.UI.Dashboard.Workout
{
    public enum WorkoutTileTab
    {
        TrainingPlan,
        Workout
    }
}
