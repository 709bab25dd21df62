/*
 * Defines the authenticated GET request that fetches every avatar part from /avatars/parts. It
 * reads the full response body and wraps the send in a constant-delay retry policy.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllAvatarPartsApiOperation : BaseAuthApiGatewayOperation<AllAvatarPartsData>
    {
        private const string UriPath = "/avatars/parts";

        /// <summary>
        /// The builder arguments set the constant-delay retry schedule used by every send of this
        /// operation.
        /// </summary>
        public GetAllAvatarPartsApiOperation(CancellationToken cancellationToken = default(CancellationToken)) : base(HttpMethod.Get, UriPath, HttpCompletionOption.ResponseContentRead,
            new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(3, 5).Build(),
            cancellationToken)
        {
        }
    }
}
