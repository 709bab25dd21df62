/*
 * A user's progress state in a training plan, NotRegistered by default.
 */
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public enum TrainingPlanState
    {
        NotRegistered,
        InProgress,
        Completed
    }   
}
