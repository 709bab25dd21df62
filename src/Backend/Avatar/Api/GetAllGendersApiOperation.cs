/*
 * Fetches all avatar genders with an authenticated GET to a fixed path, parsed as
 * AllAvatarGendersData by the base operation.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetAllGendersApiOperation : BaseAuthApiGatewayOperation<AllAvatarGendersData> {
        private const string EndpointPath = "/avatars/genders";

        public GetAllGendersApiOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, EndpointPath, cancellationToken) { }
    }
}
