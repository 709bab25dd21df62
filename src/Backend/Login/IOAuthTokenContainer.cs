/*
 * Hands out an access token asynchronously and can invalidate its grant token.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    public interface IOAuthTokenContainer
    {
        Task<string> GetAccessTokenAsync();

        void InvalidateGrantToken();
    }
}
