/*
 * Binds the shared single-item provider to the full avatar category list. It answers only for the
 * id all_avatar_categories and fetches through GetAllCategoriesApiGatewayOperation. Loading,
 * refreshing and storing are left to the base class.
 */
using System.Threading;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarCategoryCacheItemProvider : AvatarCategoriesCacheItemProviderBase<AvatarCategoriesData>
    {
        /// <summary>
        /// Callers must request exactly this key, because any other id makes ResolveAsync throw.
        /// </summary>
        public const string AllCategoriesItemId = "all_avatar_categories"; 
        protected override string SingleItemId { get; } = AllCategoriesItemId;

        public AvatarCategoryCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(httpRequestManager, currentDateTimeProvider, setup)
        {
        }

        protected override BaseAuthApiGatewayOperation<AvatarCategoriesData> CreateAuthApiGatewayOperation(CancellationToken ct)
        {
            return new GetAllCategoriesApiGatewayOperation(ct);
        }
    }
}
