/*
 * Defines the authenticated GET request for avatar part categories at /avatars/parts/categories.
 * It passes only the method, path and token to the base constructor.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;


namespace Sydenor.Backend.Avatar.Api
{
    public class GetAllCategoriesApiGatewayOperation : BaseAuthApiGatewayOperation<AvatarCategoriesData>
    {
        private const string Path = "/avatars/parts/categories";

        public GetAllCategoriesApiGatewayOperation(CancellationToken cancellationToken = default(CancellationToken)): 
            base(HttpMethod.Get, Path, cancellationToken)
        {
        }
    }
}
