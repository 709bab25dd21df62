/*
 * Adds to the token provider a start-up step taking a token and a refresh service, user id and
 * token setters, logout and refreshing.
 */
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Refreshing;

namespace Sydenor.Backend.Login
{
    public interface IOAuthTokenService : IOAuthTokenProvider, IRefreshable
    {
        void Init(OAuth2Token newToken, IUserRefreshService userRefreshService);
        
        void Logout();
        
        void SetUserId(int userId);

        void SetUserToken(OAuth2Token token);
    }
}
