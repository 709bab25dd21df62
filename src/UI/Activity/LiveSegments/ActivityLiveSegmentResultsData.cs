/*
 * Carries the live-segment results and the connection type that ActivityLiveSegmentsView.SetData
 * reads; the connection type picks the view's layout.
 */
using System.Collections.Generic;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.UI.Training.LiveSegment;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentResultsData
    {
        public IReadOnlyList<LiveSegmentResult> LiveSegments { get; set; }
        public LiveSegmentConnectionType ConnectionType { get; set; }
    }
}
