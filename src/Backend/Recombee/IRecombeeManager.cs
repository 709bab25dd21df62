/*
 * Asks Recombee for a route to ride next after a given route, with an optional recommendation id.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Recombee.Models;

namespace Sydenor.Backend.Recombee
{
    public interface IRecombeeManager
    {
        Task<RecombeeResult<RecombeeItemData>> RecommendRideNextRoute(string routeId, string recommId = null);
    }
}
