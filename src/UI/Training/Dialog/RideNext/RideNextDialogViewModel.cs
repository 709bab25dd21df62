/*
 * Holds the data for a ride-next dialog: its type, the route, the title text and the instant-ride
 * info. Only the route is required by the constructor.
 */
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Training.InstantRide;

namespace Sydenor.UI.Training.Dialog.RideNext
{
    public class RideNextDialogViewModel
    {
        public RideNextDialogType DialogType { get; set; }
        public RouteInfoData Route { get; set; }
        public string TitleText { get; set; }
        
        public InstantRideInfoData InstantRideInfoData { get; set; }

        public RideNextDialogViewModel(RouteInfoData route)
        {
            Route = route;
        }
    }
}
