/*
 * Records one rider pass through a segment, including its start and finish training times.
 */
namespace Sydenor.UI.Training.LiveSegment
{
	public class LiveSegmentPass
	{
		#region Values

		public long SegmentId { get; set; }
		public double StartTrainingTime { get; set; }
		public double FinishTrainingTime { get; set; }
		public bool IsInvalid { get; set; }

		/// <summary>
		/// A finish time of zero or below counts as not finished yet.
		/// </summary>
		public bool IsCompleted => FinishTrainingTime > 0;

		#endregion
	}
}
