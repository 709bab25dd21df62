/*
 * Holds one TrainingPeaks workout entry; the DataMember names match the keys that
 * TrainingPeaksDataFactory reads.
 */
using System.Runtime.Serialization;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
	public class TrainingPeaksData
	{
		[DataMember(Name = "id")]
		public ulong TrainingPeaksId { get; set; }

		[DataMember(Name = "completed")]
		public bool Completed { get; set; }

		[DataMember(Name = "ftp_tp")]
		public int? TrainingPeaksFtp { get; set; }

		[DataMember(Name = "interval")]
		public WorkoutData Workout { get; set; }
	}
}
