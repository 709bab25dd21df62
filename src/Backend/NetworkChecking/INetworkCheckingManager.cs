using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.NetworkChecking
{
    /// <summary>
    /// Defines a service, that selects the most suitable API host
    /// </summary>
    public interface INetworkCheckingManager : IRefreshable 
    {
        /// <summary>
        /// The state of the latest host check.
        /// </summary>
        NetworkCheckingStatus CurrentStatus { get; }
    }
}
