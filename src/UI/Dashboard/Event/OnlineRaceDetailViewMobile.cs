/*
 * Mobile variant of the event detail layout: after the base layout, the race name moves to the
 * top, the start time sits directly below it, and a visible group ride icon is shifted.
 */
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceDetailViewMobile : EventDetailViewBase
    {
        protected override void LayoutChildren()
        {
            StartListButton.Layout(1, 1, 1, 1, 0, 0, 23, 20);

            base.LayoutChildren();

            raceNameLabel.Top = 16;

            startTimeLabel.Top = raceNameLabel.Bottom;
            
            raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);

            if (groupRideIcon.Active) groupRideIcon.Top = 19;
        }
    }
}
