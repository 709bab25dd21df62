/*
 * States of a training plan session, Active being the zero default.
 */
namespace Sydenor.Backend.TrainingPlan.Model
{
    public enum TrainingPlanSessionState
    {
        Active,
        Completed,
        Cancelled
    }
}
