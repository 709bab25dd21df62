/*
 * Carries one refreshed workout's data as a read-only message payload.
 */
namespace Sydenor.Backend.Workout
{
    public class WorkoutRefreshedMessage
    {
        public WorkoutRefreshedMessage(WorkoutData data)
        {
            Data = data;
        }

        public WorkoutData Data { get; }
    }
}
