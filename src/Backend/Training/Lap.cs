/*
 * An immutable record of one lap. It holds start and end offsets for moving time and elapsed time,
 * plus start and end distance. Lap moving time, elapsed time and distance are each derived as end
 * minus start, e.g. distances 2000 and 5000 give a lap of 3000.
 */
namespace Sydenor.Backend.Training
{
    public class Lap
    {
        public string Name { get; }
        public double StartOffsetMovingTime { get; }
        public double StartOffsetElapsedTime { get; }
        public double EndOffsetMovingTime { get; }
        public double EndOffsetElapsedTime { get; }
        public double StartDistance { get; }
        public double EndDistance { get; }
        public double MovingTime => EndOffsetMovingTime - StartOffsetMovingTime;
        public double ElapsedTime => EndOffsetElapsedTime - StartOffsetElapsedTime;
        public double Distance => EndDistance - StartDistance;

        public Lap(string name, double startOffsetMovingTime, double startOffsetElapsedTime, double endOffsetMovingTime,
            double endOffsetElapsedTime, double startDistance, double endDistance)
        {
            Name = name;
            StartOffsetMovingTime = startOffsetMovingTime;
            StartOffsetElapsedTime = startOffsetElapsedTime;
            EndOffsetMovingTime = endOffsetMovingTime;
            EndOffsetElapsedTime = endOffsetElapsedTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
        }
    }
}
