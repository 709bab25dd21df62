/*
 * Base for personal record checks. A subclass supplies the measured value for an activity, and
 * AnalyzeAndCompare decides whether that value beats the stored record. It returns null when the
 * activity type doesn't fit the record's training type, when RealityLevelModified is set, when
 * computing the value throws, when the value is not a normal double or not above the record, or
 * when it is below MinThreshold. Otherwise it returns the value stamped with the activity's start
 * time.
 */
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;

namespace Sydenor.Backend.PersonalRecords.Analyzers
{
    public abstract class PersonalRecordAnalyzer
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Subclasses return the value in the record's unit. An exception thrown here is caught and
        /// treated as no record.
        /// </summary>
        protected abstract double AchievedValue(ActivityData activity, IRealRider realRider);

        public AchievedPersonalRecordData AnalyzeAndCompare(ActivityData activity, IRealRider realRider,
            PersonalRecordData data)
        {
            if (!FilterActivityType(activity, data))
            {
                return null;
            }

            if (activity.RealityLevelModified)
            {
                return null;
            }

            double value;
            double personalRecordValue;
            try
            {
                value = AchievedValue(activity, realRider);
                // A missing record counts as 0. For example, with no record and MinThreshold 10, a
                // value of 12.5 gives a new record of 12.5, while a value of 8 gives null.
                personalRecordValue = data.Record?.Value ?? 0;
            }
            catch (System.Exception ex)
            {
                Log.Warn($"Personal Record Analyzer for {data.RootId} crashed: {ex.Message}");
                return null;
            }

            // double.IsNormal rejects zero, NaN, infinities and subnormal values, so an activity
            // measuring exactly 0 never sets a record.
            if (!double.IsNormal(value) || value <= personalRecordValue)
            {
                return null;
            }

            if (value < data.MinThreshold)
            {
                return null;
            }

            return new AchievedPersonalRecordData
            {
                Value = value,
                DateTime = activity.StartTimeUtc
            };
        }

        /// <summary>
        /// Unspecified activities never match. "all" accepts any other type, "workout" only Workout
        /// and WorkoutFtpTest, and "route" everything except those two. Any other string, including
        /// null, is logged as an error and rejected; matching is case-sensitive.
        /// </summary>
        private static bool FilterActivityType(ActivityData activity, PersonalRecordData data)
        {
            var activityTrainingType = activity.ActivityType;
            var trainingType = data.TrainingType;

            switch (activityTrainingType)
            {
                case ActivityTrainingType.Unspecified:
                    return false;
            }

            switch (trainingType)
            {
                case "all":
                    return true;
                case "workout":
                    return (activityTrainingType == ActivityTrainingType.Workout ||
                            activityTrainingType == ActivityTrainingType.WorkoutFtpTest);
                case "route":
                    return activityTrainingType != ActivityTrainingType.Workout &&
                           activityTrainingType != ActivityTrainingType.WorkoutFtpTest;
                default:
                    Log.Error($"Unknown training type '{trainingType}' for personal record {data.Id}");
                    return false;
            }
        }
    }
}
