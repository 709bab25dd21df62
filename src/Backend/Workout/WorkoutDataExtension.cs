/*
 * Treats a workout's Intervals as back-to-back segments whose Durations add up to a timeline, and
 * maps a time to an interval by summing durations from the start. Lookups by time, id or extreme
 * value go through CheckWorkout, which rejects a null or empty interval list. SplitInterval and
 * SkipInterval change the list in place. Instruction lookups scan Instructions, which are expected
 * in start-time order.
 */
using System;
using System.Linq;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutDataExtension
    {
        public static WorkoutIntervalData GetInterval(this WorkoutData workout, double time)
        {
            var index = GetIntervalIndex(workout, time);
            return workout.Intervals[index];
        }

        /// <summary>
        /// Returns null when no interval has the id; after a split two intervals share an id, and
        /// the first one is returned.
        /// </summary>
        public static WorkoutIntervalData GetIntervalWithId(this WorkoutData workout, int id)
        {
            var index = GetIntervalIndexWithId(workout, id);
            if (index == -1) return null;
            return workout.Intervals[index];
        }

        /// <summary>
        /// Example with durations 60, 120, 30: at time 100 the running sum passes 60 and then
        /// reaches 180, giving index 1. Time 60 gives index 0, since a boundary belongs to the
        /// earlier interval. Times past 210 give the last index, and negative times give 0.
        /// </summary>
        public static int GetIntervalIndex(this WorkoutData workout, double time)
        {
            CheckWorkout(workout);

            if (time < 0) return 0;

            float position = 0;

            for (var i = 0; i < workout.Intervals.Count; i++)
            {
                var interval = workout.Intervals[i];
                position += interval.Duration;

                if (position >= time) return i;
            }

            return workout.Intervals.Count - 1; // last interval otherwise
        }

        public static int GetIntervalIndexWithId(this WorkoutData workout, int id)
        {
            CheckWorkout(workout);

            return workout.Intervals.FindIndex(w => w.Id == id);
        }

        /// <summary>
        /// Sums the durations before index, so with 60, 120, 30 index 2 starts at 180; an
        /// out-of-range index throws.
        /// </summary>
        public static double GetIntervalStartTime(this WorkoutData workout, int index)
        {
            CheckWorkout(workout);

            if (index < 0 || index >= workout.Intervals.Count) throw new ArgumentOutOfRangeException(nameof(index));

            float time = 0;

            for (var i = 0; i < index; i++)
            {
                time += workout.Intervals[i].Duration;
            }

            return time;
        }

        public static WorkoutIntervalData GetMaximumInterval(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            var index = GetMaximumIntervalIndex(workout, valueFunc);
            return workout.Intervals[index];
        }

        public static WorkoutIntervalData GetMinimumInterval(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            var index = GetMinimumIntervalIndex(workout, valueFunc);
            return workout.Intervals[index];
        }

        /// <summary>
        /// The strict comparison keeps the first of equal maxima and never picks a NaN value; -1 is
        /// returned when no value exceeds float.MinValue, e.g. when all are NaN.
        /// </summary>
        public static int GetMaximumIntervalIndex(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            CheckWorkout(workout);

            var max = float.MinValue;
            var maxIndex = -1;

            for (var i = 0; i < workout.Intervals.Count; i++)
            {
                var interval = workout.Intervals[i];
                var value = valueFunc(interval);

                if (!(value > max)) continue;

                maxIndex = i;
                max = value;
            }

            return maxIndex;
        }

        /// <summary>
        /// Mirrors the maximum search: the first of equal minima wins, and -1 is returned when no
        /// value is below float.MaxValue.
        /// </summary>
        public static int GetMinimumIntervalIndex(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            CheckWorkout(workout);

            var min = float.MaxValue;
            var minIndex = -1;
            
            for (var i = 0; i < workout.Intervals.Count; i++)
            {
                var interval = workout.Intervals[i];
                var value = valueFunc(interval);

                if (!(value < min)) continue;

                minIndex = i;
                min = value;
            }

            return minIndex;
        }

        /// <summary>
        /// Splits at time and marks the part from time onwards as skipped; it returns -1 and marks
        /// nothing when time is not strictly inside an interval.
        /// </summary>
        public static int SkipInterval(this WorkoutData workout, double time)
        {
            var index = workout.SplitInterval(time);
            if (index == -1) return -1;
            workout.Intervals[index].SetSkipped();
            return index;
        }

        /// <summary>
        /// Example with durations 60, 120, 30 and time 100: index 1 spans 60 to 180, so a copy
        /// lasting 80 is inserted at index 2, the original shrinks to 40, and 2 is returned. Times
        /// on a boundary, before 0 or past the end give -1 and leave the list unchanged.
        /// </summary>
        public static int SplitInterval(this WorkoutData workout, double time)
        {
            var index = workout.GetIntervalIndex(time);

            var interval = workout.Intervals[index];
            var startTime = workout.GetIntervalStartTime(index);
            var endTime = startTime + interval.Duration;

            if (time <= startTime || time >= endTime) return -1;
            
            // The second part copies the listed fields, including Id, so both parts share one id.
            var newInterval = new WorkoutIntervalData
            {
                Duration = (float) (endTime - time),
                Id = interval.Id,
                PrimaryValue = interval.PrimaryValue,
                SecondaryValue = interval.SecondaryValue,
                Order = interval.Order,
                Text = interval.Text,
                MediaTime = interval.MediaTime
            };

            workout.Intervals.Insert(index + 1, newInterval);

            // Shrinking after the insert keeps the two parts' durations summing to the original
            // duration.
            interval.Duration -= newInterval.Duration;

            return index + 1;
        }

        /// <summary>
        /// Sets the primary and secondary values to the same number; index is not range-checked
        /// here, so the list throws for a bad index.
        /// </summary>
        public static void SetValueAt(this WorkoutData workout, int index, double value)
        {
            var interval = workout.Intervals[index];
            interval.PrimaryValue = (float)value;
            interval.SecondaryValue = (float)value;
        }

        private static void CheckWorkout(WorkoutData workout)
        {
            if (workout.Intervals == null || workout.Intervals.Count == 0)
            {
                throw new ArgumentException("Workout must contain at least one interval.");
            }
        }

        #region FTP Test

        /// <summary>
        /// Decides by workout id through WorkoutManager, not by the intervals' content.
        /// </summary>
        public static bool IsFtpTest(this WorkoutData workout)
        {
            return WorkoutManager.IsFtpTest(workout.Id);
        }

        #endregion
        
        #region Instructions

        /// <summary>
        /// Returns the first instruction whose window from TimeFromStart to TimeFromStart plus
        /// ShowTimeDuration, end included, holds workoutTime; the scan stops at the first
        /// instruction that starts later. Example: instructions at 10 and 30, each shown for 5,
        /// give the first instruction at time 12 and null at time 20. startOffset lets a caller
        /// resume from a known index. Instructions must not be null, which HasInstructions checks.
        /// </summary>
        public static WorkoutInstructionData GetInstructionForTime(this WorkoutData workout, double workoutTime, int startOffset = 0)
        {
            for (var i = startOffset; i < workout.Instructions.Count; i++)
            {
                var instruction = workout.Instructions[i];

                var startTime = instruction.TimeFromStart;
                if (startTime > workoutTime)
                {
                    break;
                }

                var timeEnd = startTime + instruction.ShowTimeDuration;

                if (workoutTime <= timeEnd)
                {
                    return instruction;
                }
            }

            return null;
        }

        public static int GetInstructionIndex(this WorkoutData workout, WorkoutInstructionData instruction)
        {
            // Returns -1 when the instruction is not in the list.
            return workout.Instructions.FindIndex(i => i == instruction);
        }

        public static bool HasInstructions(this WorkoutData workout)
        {
            return workout.Instructions != null && workout.Instructions.Count > 0;
        }
        
        #endregion
    }
}
