/*
 * Returns the route rider for a given user id.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.GroupRide
{
    public interface IRouteRiderProvider
    {
        IRouteRider GetRider(int userId);
    }
}
