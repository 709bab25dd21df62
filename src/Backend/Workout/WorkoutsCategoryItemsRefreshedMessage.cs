/*
 * Workout-typed message carrying one category's id and its workouts, both passed straight to the
 * generic base.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutsCategoryItemsRefreshedMessage : CategoryItemsRefreshedMessage<WorkoutData>
    {
        public WorkoutsCategoryItemsRefreshedMessage(int categoryId, IReadOnlyList<WorkoutData> data) : base(categoryId, data)
        {
        }
    }
}
