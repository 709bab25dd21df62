/*
 * Raw segment record as parsed; SegmentTypeId uses ChallengeDataFactory's values, 1 for route and
 * 6 for workout.
 */
using System;

namespace Sydenor.Backend.Challenge.Models.DataContainer
{
	[Serializable]
	public class ChallengeSegmentData
	{
		public int RouteId { get; set; }
		public int WorkoutId { get; set; }
		public int SegmentTypeId { get; set; }
		public bool Finished { get; set; }
	}
}
