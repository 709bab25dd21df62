/*
 * Carries a finished segment's result as a message payload.
 */
namespace Sydenor.UI.Training.LiveSegment
{
	public class LiveSegmentFinishedMessage
	{
		public LiveSegmentResult FinishedSegmentData { get; private set; }

		public LiveSegmentFinishedMessage(LiveSegmentResult data)
		{
			FinishedSegmentData = data;
		}
	}
}
