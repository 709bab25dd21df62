/*
 * Exchanges a refresh token for a new OAuth2Token, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    public interface IUserRefreshService
    {
        Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct = default);
    }

}
