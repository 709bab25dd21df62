/*
 * Binds an IOAuthTokenProvider to one CancellationToken, so callers can fetch a token or
 * invalidate the grant without passing a cancellation token each time.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Login
{
    public class OAuthTokenOnTimeContainer : IOAuthTokenContainer
    {
        private readonly IOAuthTokenProvider oAuthTokenProvider;
        private readonly CancellationToken cancellationToken;

        public OAuthTokenOnTimeContainer(IOAuthTokenProvider oAuthTokenProvider,
                                         CancellationToken cancellationToken)
        {
            this.oAuthTokenProvider = oAuthTokenProvider;
            this.cancellationToken = cancellationToken;
        }
        
        public async Task<string> GetAccessTokenAsync()
        {
            // Passes the stored cancellation token and requestNewAccessToken false on every call.
            return await oAuthTokenProvider
                        .GetAccessTokenAsync(cancellationToken: cancellationToken,
                                             requestNewAccessToken: false);
        }

        /// <summary>
        /// Forwards the stored cancellation token to the provider.
        /// </summary>
        public void InvalidateGrantToken()
        {
            oAuthTokenProvider.InvalidateGrantToken(cancellationToken);
        }
    }
}
