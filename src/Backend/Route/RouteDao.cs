using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Category;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Stores one user's routes on the device: the route infos by category (as the base does),
    /// the recommended list, each route's detail, and the virtual partners chosen per route.
    /// </summary>
    public class RouteDao : CategoryItemsDao<RouteInfoData>
    {
        private const string Type = "routes";

        private readonly int userId;

        public RouteDao(int userId, IStorageManager storage = null) : base(userId, Type, storage)
        {
            this.userId = userId;
        }

        /// <summary>
        /// The stored recommendations; empty when none are stored.
        /// </summary>
        public List<RouteRecommendationData> LoadRecommended()
        {
            return storage.LoadJson<List<RouteRecommendationData>>(Key("recommended")) ?? new List<RouteRecommendationData>();
        }

        public void SaveRecommended(IEnumerable<RouteRecommendationData> recommended)
        {
            storage.SaveJson(Key("recommended"), recommended.ToList());
        }

        /// <summary>
        /// The stored detail of a route; null when none is stored.
        /// </summary>
        public RouteDetailData LoadRouteDetail(int routeId)
        {
            var key = Key("detail", routeId);
            var detail = storage.LoadJson<RouteDetailData>(key);
            return CheckId(detail, routeId, key) ? detail : null;
        }

        public void AddOrUpdateDetail(int routeId, RouteDetailData detail)
        {
            storage.SaveJson(Key("detail", routeId), detail);
        }

        /// <summary>
        /// The virtual partners chosen for a route; empty when none are stored.
        /// </summary>
        public IReadOnlyList<VirtualPartnerData> LoadVirtualPartners(int routeId)
        {
            return storage.LoadJson<List<VirtualPartnerData>>(Key("virtualpartners", routeId)) ?? new List<VirtualPartnerData>();
        }

        public void SaveVirtualPartners(int routeId, IList<VirtualPartnerData> virtualPartners)
        {
            storage.SaveJson(Key("virtualpartners", routeId), virtualPartners.ToList());
        }

        private string Key(params object[] parts)
        {
            return StorageManager.CreateUserKey(userId, new object[] { Type }.Concat(parts).ToArray());
        }
    }
}
