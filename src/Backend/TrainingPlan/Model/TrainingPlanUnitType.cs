/*
 * Kinds of training plan unit; Workout is the only member.
 */
namespace Sydenor.Backend.TrainingPlan.Model
{
    public enum TrainingPlanUnitType
    {
        Workout
    }
}
