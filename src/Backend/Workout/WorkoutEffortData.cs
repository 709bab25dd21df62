/*
 * Holds one recorded attempt at a workout as parsed by WorkoutDataFactory: when it happened, how
 * long it took, and its Tss and If values.
 */
using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutEffortData : BaseData
    {
        public DateTime Date;
        public TimeSpan Duration;
        public float Tss;
        public float If;
    }
}
