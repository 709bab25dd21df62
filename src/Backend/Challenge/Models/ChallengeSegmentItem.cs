/*
 * Read-only view of one challenge segment that turns the raw type id into ChallengeSegmentType.
 */
using System;
using Sydenor.Backend.Challenge.Models.DataContainer;

namespace Sydenor.Backend.Challenge.Models
{
	public class ChallengeSegmentItem
	{
		public ChallengeSegmentItem(ChallengeSegmentData container)
		{
			if (container == null) {
				throw new ArgumentNullException("ChallengeSegmentItem cannot be created because container is null.");
			}
			RouteId = container.RouteId;
			WorkoutId = container.WorkoutId;
			// 1 maps to Route and 6 to Workout. Any other id throws ArgumentException, which also
			// stops the enclosing ChallengeItem from being built.
			SegmentTypeId = container.SegmentTypeId switch {
					ChallengeDataFactory.ChallengeSegmentTypeRoute  => ChallengeSegmentType.Route,
					ChallengeDataFactory.ChallengeSegmentTypeWorkout => ChallengeSegmentType.Workout,
					_ => throw new ArgumentException($"Segment type id {container.SegmentTypeId} is not valid.")
			};
			Finished = container.Finished;
		}

		public ChallengeSegmentType SegmentTypeId { get; }
		public int RouteId { get; }
		public int WorkoutId { get; }
		public bool Finished {  get; }
	}
}
