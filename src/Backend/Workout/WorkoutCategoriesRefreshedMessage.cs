/*
 * Workout-specific category refresh message that passes the category list unchanged to the shared
 * base.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoriesRefreshedMessage : CategoriesRefreshedMessage
    {
        public WorkoutCategoriesRefreshedMessage(IReadOnlyList<CategoryData> categories) : base(categories)
        {
        }
    }
}
