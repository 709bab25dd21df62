/*
 * Supplies per-id loading of a user's category parts: each requested id becomes a
 * GetUserCategoryPartsApiOperation that carries that id and the cancellation token. The caching
 * flow itself comes from BaseAvatarWithoutPersistCacheItemProvider.
 */
using System.Threading;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar.CacheItemProvider
{
    public class AvatarCategoryPartsCacheItemProvider : BaseAvatarWithoutPersistCacheItemProvider<AvatarUserCategoryPartsData>
    {
        public AvatarCategoryPartsCacheItemProvider(HttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, Cache.Model.SydenorCacheSetup setup) : base(httpRequestManager, currentDateTimeProvider, setup)
        {
        }

        /// <summary>
        /// A new operation is built for each call, so the id passed in decides which parts list is
        /// requested.
        /// </summary>
        protected override BaseAuthApiGatewayOperation<AvatarUserCategoryPartsData> CreateLoadingOperation(string id, CancellationToken ct)
        {
            return new GetUserCategoryPartsApiOperation(id, ct);
        }
    }
}
