/*
 * Carries a segment item as a message payload once that segment is ready.
 */
using Sydenor.Backend.LiveSegment.Model;

namespace Sydenor.UI.Training.LiveSegment
{
	public class LiveSegmentReadyMessage
	{
		public LiveSegmentItem SegmentData { get; }

		public LiveSegmentReadyMessage(LiveSegmentItem data) { SegmentData = data; }
	}
}
