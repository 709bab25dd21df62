/*
 * Tracks the segment the main rider is currently riding, deriving elapsed time, remaining distance
 * and progress from the rider's live values. The start time is captured once in the constructor,
 * so every later reading is measured against that moment.
 */
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.UI.Training.LiveSegment
{
	public class ActiveLiveSegment
	{
		#region Values

		public TrainingLiveSegment Segment { get; private set; }
		public string SegmentName => Segment.Data.Name;
		public double SegmentTime => mainRider.TrainingTime - startTime;
		/// <summary>
		/// With Length 1000, EndDistance 5000 and LapDistance 4750, the remaining distance is 250
		/// and progress is 1 − 250/1000 = 0.75.
		/// </summary>
		public double SegmentProgress => 1d - RemainingDistance / Segment.Length;
		public double RemainingDistance => Segment.EndDistance - mainRider.LapDistance;

		#endregion

		#region Initialization

		private readonly IRouteRider mainRider;
		private readonly double startTime;

		public ActiveLiveSegment(TrainingLiveSegment segment, IRouteRider rider)
		{
			Segment = segment;
			mainRider = rider;
			startTime = rider.TrainingTime;
		}

		#endregion
	}
}
