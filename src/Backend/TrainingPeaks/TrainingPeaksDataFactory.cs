/*
 * Turns the JSON array from the workouts-of-day call into TrainingPeaksData objects, parsing each
 * entry's embedded workout with WorkoutDataFactory.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
	public static class TrainingPeaksDataFactory
	{
		public static IReadOnlyList<TrainingPeaksData> ParseTrainingPeakDataList(IEnumerable<object> json) {
			// Null input yields null rather than an empty list.
			return json?.ParseList(TryParseTrainingPeakData);
		}


		private static TrainingPeaksData TryParseTrainingPeakData(IDictionary<string, object> json) {
			// A null or empty entry yields null rather than an object with default values.
			return json?.Count > 0 ? ParseIntervalTpData(json) : null;
		}

		private static TrainingPeaksData ParseIntervalTpData(IDictionary<string, object> json) {
			return new TrainingPeaksData {
				TrainingPeaksId = json.GetUnsignedLong("id"),
				Completed       = json.GetBool("completed"),
				TrainingPeaksFtp= json.GetIntNullable("ftp_tp"),
				Workout         = WorkoutDataFactory.ParseWorkout(json.GetJsonObject("interval"))
			};
		}
	}
}
