/*
 * Converts an OAuth2Token into a persist token string and restores a token from one, on top of
 * refreshing.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    public interface IUserPersistService : IUserRefreshService
    {
        Task<String> GetPersistToken(OAuth2Token token);
        Task<OAuth2Token> GetRestoredUser(String persistToken);
    }
}
