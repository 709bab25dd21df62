/*
 * An immutable pair of a time and a value; both are set once in the constructor behind private
 * setters.
 */
namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalModificator
    {
        public double ChangeTime { get; private set; }
        public float ChangeValue { get; private set; }

        public WorkoutIntervalModificator(double time, float value)
        {
            ChangeTime = time;
            ChangeValue = value;
        }
    }
}
