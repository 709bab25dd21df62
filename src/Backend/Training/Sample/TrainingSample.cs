/*
 * Immutable record of one measured value: which attribute it is, the reading, and its timestamp.
 */
using System;

namespace Sydenor.Backend.Training.Sample
{
    public class TrainingSample
    {
        public TrainingSample(SydenorAttribute type, double value, TimeSpan timestamp)
        {
            Type = type;
            Value = value;
            Timestamp = timestamp;
        }

        public SydenorAttribute Type { get; }
        public double Value { get; }
        public TimeSpan Timestamp { get; }
    }
}
