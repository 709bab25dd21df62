/*
 * Fetches the avatar part category types with an authenticated GET to a fixed path, parsed as
 * AvatarCategoryTypesData.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetAvatarCategoryTypesApiGatewayOperation : BaseAuthApiGatewayOperation<AvatarCategoryTypesData> {
        private const string Path = "/avatars/parts/category-types";

        public GetAvatarCategoryTypesApiGatewayOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, Path, cancellationToken) { }
    }
}
