/*
 * Fetches all avatar presets with an authenticated GET, parsed as AllAvatarPresetsData.
 * UserAvatarPresets uses the "/available" sub-path of this endpoint.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetAvatarPresetsApiOperation : BaseAuthApiGatewayOperation<AllAvatarPresetsData> {
        private const string EndpointPath = "/avatars/presets";

        public GetAvatarPresetsApiOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, EndpointPath, cancellationToken) { }
    }
}
