/*
 * Holds the instant ride shown by the sibling InstantRidesTilePageView and fills in the parts that
 * depend on its route: the background image from RouteManager and the live rider count from
 * InstantRideManager. Set starts both lookups. The two message handlers update the same view when
 * refreshed values for the current route arrive.
 */
#nullable enable

using System.Threading.Tasks;

using Caliburn.Micro;

using PeldaRia.UI.Controller;

using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Training.InstantRide;

namespace Sydenor.UI.Dashboard.InstantRides
{
    public class InstantRidesTilePageViewController : ViewController, IHandle<RouteDetailRefreshedMessage>,
        IHandle<InstantRideLiveRidesCountRefreshedMessage>
    {
        private RouteManager routeManager = null!;
        private InstantRidesTilePageView view = null!;
        private InstantRideManager instantRideManager = null!;

        public InstantRideInfoData? Data { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            routeManager = IoC.Get<RouteManager>();
            instantRideManager = IoC.Get<InstantRideManager>();
            view = GetComponent<InstantRidesTilePageView>();
        }

        public void Set(InstantRideInfoData instantRideData)
        {
            Data = instantRideData;
            // Not awaited: the count request runs on while SetImage proceeds, and the count
            // reaches the view when the request completes.
            LoadRouteRidersCount();
            SetImage();
        }

        private void SetImage()
        {
            if (Data == null || IsDestroyed) return;

            // If the route detail or its info is absent, the URL passed to the view is null.
            var routeDetail = routeManager.GetRouteDetail(Data.RouteId);
            var imageUrl = routeDetail?.RouteInfo?.VideoScreen;
            view.SetBackgroundImageUrl(imageUrl);
        }

        private async Task LoadRouteRidersCount()
        {
            // Data is non-null here because Set assigns it just before calling this. The
            // IsDestroyed check after the await drops a result that arrives once the tile is gone.
            var ridersCount = await instantRideManager.GetLiveRidersCountAsync(Data!.RouteId, default);
            if (IsDestroyed) return;

            view.SetRiderCount(ridersCount);
        }

        void IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            // A page still without data and messages for other routes are ignored.
            if (IsDestroyed || message == null || message.RouteId != Data?.RouteId) return;

            view.SetBackgroundImageUrl(message.RouteDetail?.RouteInfo?.VideoScreen);
        }

        void IHandle<InstantRideLiveRidesCountRefreshedMessage>.Handle(
            InstantRideLiveRidesCountRefreshedMessage message)
        {
            // Same filter as the route detail handler: only counts for the route now shown reach
            // the view.
            if (IsDestroyed || message == null || Data?.RouteId != message.RouteId) return;

            view.SetRiderCount(message.LiveRidesCount);
        }
    }
}
