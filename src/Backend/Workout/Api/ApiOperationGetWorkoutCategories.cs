/*
 * Reuses the base category request and only points it at the workout categories path.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout.Api
{
    public class ApiOperationGetWorkoutCategories : ApiOperationGetCategories
    {
        protected override string Uri => "/interval/categories";
    }
}
