/*
 * Turns decoded JSON objects from the workout endpoints into WorkoutData, WorkoutIntervalData,
 * WorkoutInstructionData and WorkoutEffortData. Each Parse method reads its fields by key through
 * JsonConvertor, and each list method applies a single-item parser to every element of a JSON
 * array. ParseWorkout nests the interval, instruction and category parsers, and maps the type and
 * certification strings onto enums with fixed fallbacks. ParseWorkoutList and ParseWorkout serve
 * the list and detail operations, and ParseWorkoutEffortList serves the efforts request.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutDataFactory
    {
        /// <summary>
        /// Used for list responses; ParseWorkout handles each element.
        /// </summary>
        public static IReadOnlyList<WorkoutData> ParseWorkoutList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkout);
        }

        public static WorkoutData ParseWorkout(IDictionary<string, object> json)
        {
            // LastRefreshed is stamped with the local clock at parse time, not read from the JSON.
            // The segments array becomes Intervals, and the categories array becomes a list of int
            // ids.
            var workout = new WorkoutData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                LastRefreshed = DateTimeUtils.Now,
                Name = JsonConvertor.GetString(json, "name"),
                AuthorName = JsonConvertor.GetString(json, "authorname"),
                AuthorUserId = JsonConvertor.GetInt(json, "authorid"),
                Description = JsonConvertor.GetString(json, "description"),
                Type = ParseWorkoutType(JsonConvertor.GetString(json, "intervaltypeid")),
                Intervals = ParseWorkoutIntervaltList(JsonConvertor.GetJsonArray(json, "segments")),
                Instructions = ParseWorkoutInstructionList(JsonConvertor.GetJsonArray(json, "instructions")),
                Certification = ParseWorkoutCertification(JsonConvertor.GetString(json, "certification")),
                Tss = JsonConvertor.GetFloat(json, "tss"),
                If = JsonConvertor.GetFloat(json, "if"),
                Duration = JsonConvertor.GetFloat(json, "duration"),
                VideoPreviewUrl = JsonConvertor.GetString(json, "preview"),
                VideoUrl = JsonConvertor.GetString(json, "videourl"),
                IsFavourite = JsonConvertor.GetBool(json, "isfavourite"),
                PromoPictureUrl = JsonConvertor.GetString(json, "promo_picture_url"),
                Categories = JsonConvertor.ParseList<object, int>(JsonConvertor.GetJsonArray(json, "categories"), JsonConvertor.ParseInt),
                RecommendedRouteId = JsonConvertor.GetInt(json, "recommendedrouteid"),
                CoinsForCompletion = JsonConvertor.GetInt(json, "coins_for_completion")
            };

            return workout;
        }

        private static List<WorkoutIntervalData> ParseWorkoutIntervaltList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutInterval);
        }

        private static List<WorkoutInstructionData> ParseWorkoutInstructionList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutInstruction);
        }

        private static WorkoutIntervalData ParseWorkoutInterval(IDictionary<string, object> json)
        {
            // The JSON keys value and value2 fill PrimaryValue and SecondaryValue; mediatime is
            // read as an int and widened into the float MediaTime.
            var interval = new WorkoutIntervalData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Duration = JsonConvertor.GetFloat(json, "duration"),
                PrimaryValue = JsonConvertor.GetFloat(json, "value"),
                SecondaryValue = JsonConvertor.GetFloat(json, "value2"),
                Text = JsonConvertor.GetString(json, "text"),
                MediaTime = JsonConvertor.GetInt(json, "mediatime"),
                Order = JsonConvertor.GetInt(json, "order")
            };

            return interval;
        }

        private static WorkoutInstructionData ParseWorkoutInstruction(IDictionary<string, object> json)
        {
            // The showtime key fills ShowTimeDuration and timefromstart fills TimeFromStart.
            var instruction = new WorkoutInstructionData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                TimeFromStart = JsonConvertor.GetFloat(json, "timefromstart"),
                ShowTimeDuration = JsonConvertor.GetFloat(json, "showtime"),
                Text = JsonConvertor.GetString(json, "text"),
            };

            return instruction;
        }

        public static List<WorkoutEffortData> ParseWorkoutEffortList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutEffort);
        }

        private static WorkoutEffortData ParseWorkoutEffort(IDictionary<string, object> json)
        {
            // The date is read as UTC. The duration arrives as whole seconds, so 90 becomes a
            // TimeSpan of 1 minute 30 seconds.
            var effort = new WorkoutEffortData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Date = JsonConvertor.GetDateTimeUtc(json, "date"),
                Duration = TimeSpan.FromSeconds(JsonConvertor.GetInt(json, "duration")),
                Tss = JsonConvertor.GetFloat(json, "tss"),
                If = JsonConvertor.GetFloat(json, "if")
            };
            return effort;
        }

        private static WorkoutType ParseWorkoutType(string str)
        {
            // A type string that fails to convert yields WorkoutType.All instead of failing the
            // whole parse.
            if (EnumUtils<WorkoutType>.TryConvert(str, out var result, false))
            {
                return result;
            }

            return WorkoutType.All;
        }

        private static WorkoutCertification ParseWorkoutCertification(string str)
        {
            // A failed conversion falls back to New. This call passes true as the third TryConvert
            // argument, while the type parser passes false.
            if (EnumUtils<WorkoutCertification>.TryConvert(str, out var result, true))
            {
                return result;
            }

            return WorkoutCertification.New;
        }
    }
}
