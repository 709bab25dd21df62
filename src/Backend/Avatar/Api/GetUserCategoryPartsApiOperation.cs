/*
 * Fetches the parts of one avatar category with an authenticated GET. The category id becomes the
 * last path segment of the request.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetUserCategoryPartsApiOperation : BaseAuthApiGatewayOperation<AvatarUserCategoryPartsData> {
        private const string PathTemplate = "/avatars/parts/categories/{0}";

        public GetUserCategoryPartsApiOperation(string categoryId, CancellationToken cancellationToken = default) : base(HttpMethod.Get, string.Format(PathTemplate, categoryId), cancellationToken) { }
    }
}
