/*
 * Carries a freshly loaded live rides count for one route; the constructor takes the count before
 * the route id.
 */
namespace Sydenor.Backend.Training.InstantRide
{
    public class InstantRideLiveRidesCountRefreshedMessage
    {
        public int RouteId { get; }

        public int LiveRidesCount { get; }

        public InstantRideLiveRidesCountRefreshedMessage(int data, int routeId)
        {
            LiveRidesCount = data;
            RouteId = routeId;
        }    
    }
}
