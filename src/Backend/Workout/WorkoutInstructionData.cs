/*
 * Holds one timed text instruction within a workout, as parsed by WorkoutDataFactory.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutInstructionData : BaseData
    {
        public string Text;
        public float ShowTimeDuration;
        public float TimeFromStart;
    }
}
