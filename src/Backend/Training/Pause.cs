/*
 * An immutable record of one pause: its start offset in moving and in elapsed time, plus its
 * duration.
 */
namespace Sydenor.Backend.Training
{
    public class Pause
    {
        public double StartOffsetMovingTime { get; }
        public double StartOffsetElapsedTime { get; }

        public double Duration { get; }

        public Pause(double startOffsetMovingTime, double startOffsetElapsedTime, double duration)
        {
            StartOffsetMovingTime = startOffsetMovingTime;
            StartOffsetElapsedTime = startOffsetElapsedTime;
            Duration = duration;
        }
    }
}
