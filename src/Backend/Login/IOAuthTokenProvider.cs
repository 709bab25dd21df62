using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Gives access tokens to the current user's requests.
    /// </summary>
    public interface IOAuthTokenProvider
    {
        bool HasUserToken { get; }

        DateTime? TokenExpiration { get; }

        IOAuthTokenContainer GetTokenContainer(CancellationToken ct);

        /// <summary>
        /// With requestNewAccessToken set, a new token is fetched even if the cached one has not expired.
        /// </summary>
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default, bool requestNewAccessToken = false);

        void InvalidateGrantToken(CancellationToken ct);
        
        int UserId { get; }

        string FirebaseUid { get; }
    }
}
