/*
 * Holds one workout segment. The extension methods mark a segment skipped by setting both of its
 * values to NaN.
 */
using Sydenor.Backend.Storage;
using UnityEngine;

namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalData : BaseData
    {
        public string Text;
        public float PrimaryValue;
        public float SecondaryValue;
        public float MediaTime;
        public float Duration;
        public int Order;
    }

    public static class WorkoutIntervalDataExtension
    {
        public static void SetSkipped(this WorkoutIntervalData interval)
        {
            interval.PrimaryValue = float.NaN;
            interval.SecondaryValue = float.NaN;
        }

        public static bool IsSkipped(this WorkoutIntervalData interval)
        {
            // Both values must be NaN. A comparison with == can never match NaN, which is why
            // IsNaN is used.
            return float.IsNaN(interval.PrimaryValue) && float.IsNaN(interval.SecondaryValue);
        }
    }
}
