/*
 * Immutable holder for a single route id, assigned once in the constructor.
 */
namespace Sydenor.UI.Dashboard.Challenge
{
    public class StartNextRideMessage
    {
        public int RouteId { get; private set; }
        
        public StartNextRideMessage(int routeId)
        {
            RouteId = routeId;
        }
    }
}
