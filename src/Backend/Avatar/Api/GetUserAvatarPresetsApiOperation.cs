/*
 * Fetches only the presets available to the current user with an authenticated GET, parsed as
 * UserAvatarPresetsData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetUserAvatarPresetsApiOperation : BaseAuthApiGatewayOperation<UserAvatarPresetsData> {
        private const string EndpointPath = "/avatars/presets/available";

        public GetUserAvatarPresetsApiOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, EndpointPath, cancellationToken) { }
    }
}
