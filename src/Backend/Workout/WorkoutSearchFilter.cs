/*
 * Extends the base search filter with workout type ids and a name.
 */
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutSearchFilter : BaseSearchFilter
    {
        public int[] WorkoutTypes { get; set; }

        public string Name { get; set; }
    }
}
