/*
 * Anything that refreshes asynchronously; IOAuthTokenService and INetworkCheckingManager extend
 * it.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Refreshing
{
    public interface IRefreshable
    {
        Task RefreshAsync();
    }
}
