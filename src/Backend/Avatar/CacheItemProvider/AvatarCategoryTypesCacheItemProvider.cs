/*
 * Binds the shared single-item provider to the list of avatar category types. It answers only for
 * all_avatar_category_types and fetches through GetAvatarCategoryTypesApiGatewayOperation, while
 * the base class handles storage, refresh and loading.
 */
using System.Threading;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarCategoryTypesCacheItemProvider : AvatarCategoriesCacheItemProviderBase<AvatarCategoryTypesData>
    {
        /// <summary>
        /// This is the only key ResolveAsync accepts for this provider, and passing any other id
        /// throws.
        /// </summary>
        public const string AllCategoryTypesItemId = "all_avatar_category_types"; 
        protected override string SingleItemId { get; } = AllCategoryTypesItemId;

        public AvatarCategoryTypesCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(httpRequestManager, currentDateTimeProvider, setup)
        {
        }

        protected override BaseAuthApiGatewayOperation<AvatarCategoryTypesData> CreateAuthApiGatewayOperation(CancellationToken ct)
        {
            return new GetAvatarCategoryTypesApiGatewayOperation(ct);
        }
    }
}
