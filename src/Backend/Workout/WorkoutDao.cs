/*
 * Stores WorkoutData items per user and type, forwarding the optional storage manager unchanged to
 * the base.
 */
using Sydenor.Backend.Category;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutDao : CategoryItemsDao<WorkoutData>
    {
        public WorkoutDao(int userId, string type, IStorageManager storage = null) : base(userId, type, storage)
        {
        }
    }
}
