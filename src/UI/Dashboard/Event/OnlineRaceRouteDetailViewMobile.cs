/*
 * Mobile route detail that destroys the inherited route length and climb element and places route
 * info, video and laps label in a compact layout.
 */
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceRouteDetailViewMobile : OnlineRaceRouteDetailViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();
            Destroy(routeLengthClimb.gameObject);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            routeInfo.Height = 60;
            routeInfo.Layout(0f, 0f, 0f, 0f, 20, 16, 0, 0);
            routeVideo.Layout(0f, 1f, 0f, 1f, 20, 0, 0, 20);
            lapsLabel.Top = 56f;
            // The laps label moves to 140 when the estimated time label is active and sits at 160
            // otherwise.
            lapsLabel.Left = estimatedRouteTimeLabel.Active ? 140 : 160;
        }
    }
}
