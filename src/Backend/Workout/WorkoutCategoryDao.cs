/*
 * Workout category storage; the constructor takes the user id first but passes the type first to
 * the base.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutCategoryDao : CategoryDao
    {
        public WorkoutCategoryDao(int userId, string type) : base(type, userId)
        {
        }
    }
}
