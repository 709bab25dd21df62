/*
 * Loads virtual partners for a route and pairs each with its downloaded activity. The chosen
 * partners come from local route storage, and their activities come from the API, fetched in
 * parallel. The personal best comes from an API query for the user's fastest entry. Results
 * collect in VirtualPartnerResult. A null activity or a duplicate partner marks the result
 * invalid, and Data exposes only the pairs that have an activity.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Training.Riders.VirtualPartner
{
    public class VirtualPartnerManager
    {
        private readonly RouteDao routeDao;
        private readonly IUserManager userManager;

        public VirtualPartnerManager(IUserManager userManager)
        {
            this.userManager = userManager;
            // Local storage is keyed by the current user's id, read once at construction.
            routeDao = new RouteDao(userManager.GetUser().Id, null);
        }

        public async Task<VirtualPartnerResult> LoadVirtualPartnersAndActivities(int routeId,
            CancellationToken token)
        {
            // At most 50 partners are used, in stored order.
            var chosenVirtualPartners = LoadChosenVirtualPartners(routeId)?.Take(50).ToList();
            if (chosenVirtualPartners == null ||
                chosenVirtualPartners.Count == 0)
            {
                // No stored partners gives an empty result that is still valid.
                return new VirtualPartnerResult();
            }

            // One request per partner, all awaited together.
            var virtualPartnersActivities = await DownloadVirtualPartnersActivities(chosenVirtualPartners, token);

            // Checked after the downloads finish, so a cancellation that arrives late still stops
            // result assembly.
            token.ThrowIfCancellationRequested();

            var result = new VirtualPartnerResult();
            foreach (var virtualPartnerActivity in virtualPartnersActivities)
            {
                // A missing activity makes the result invalid; it is recorded against the partner
                // of the first missing download.
                if (virtualPartnerActivity == null)
                {
                    result.Add(chosenVirtualPartners[virtualPartnersActivities.IndexOf(virtualPartnerActivity)], null);
                    continue;
                }

                // Matches by activity id. With duplicate activity ids, each activity pairs with
                // the first partner holding that id.
                var partnerData =
                    chosenVirtualPartners.FirstOrDefault(p => p.ActivityId == virtualPartnerActivity.Id);

                // An activity that matches no chosen partner is dropped without affecting IsValid.
                if (partnerData == null)
                    continue;

                result.Add(partnerData, virtualPartnerActivity);
            }

            return result;
        }

        public async Task<VirtualPartnerResult> LoadVirtualPersonalBestPartnerAndActivity(int routeId,
            CancellationToken token)
        {
            var pbDataList = await LoadPersonalBest(routeId, token);
            // No personal best gives an empty, valid result.
            if (pbDataList == null)
            {
                return new VirtualPartnerResult();
            }

            var pbActivityData = await DownloadPersonalBestActivity(pbDataList, token);
            var result = new VirtualPartnerResult();
            // A missing activity here marks the result invalid.
            result.Add(pbDataList, pbActivityData);
            return result;
        }

        /// <summary>
        /// Queries the user's own entries sorted by time ascending, with limit 1 and offset 0, so
        /// the single row is the fastest.
        /// </summary>
        public async Task<VirtualPartnerData> LoadPersonalBest(int routeId, CancellationToken token)
        {
            var virtualPartnerData = await new ApiOperationGetVirtualPartners(
                    routeId, new VirtualPartnerFilter
                    {
                        UserName = userManager.GetUser().Username,
                        OrderBy = VirtualPartnerOrderBy.Time,
                        OrderDir = VirtualPartnerOrderDirection.Ascending
                    }, 1, 0)
                .SendAsync(token, false);

            var pbData = virtualPartnerData?.FirstOrDefault();
            if (pbData != null)
            {
                // The returned entry is marked as the personal best.
                pbData.Type = VirtualRiderType.MyPersonalBest;
            }

            return pbData;
        }

        public IReadOnlyList<VirtualPartnerData> LoadChosenVirtualPartners(int id)
        {
            return routeDao.LoadVirtualPartners(id);
        }

        public void SaveChosenVirtualPartners(int id, IList<VirtualPartnerData> vps)
        {
            routeDao.SaveVirtualPartners(id, vps);
        }

        /// <summary>
        /// Sends without a cancellation token.
        /// </summary>
        public static Task<IReadOnlyList<VirtualPartnerData>> GetVirtualPartners(int routeId,
            VirtualPartnerFilter filter, int limit, int offset)
        {
            return new ApiOperationGetVirtualPartners(routeId, filter, limit, offset)
                .SendAsync(false);
        }

        private static async Task<VirtualPartnerActivityData> DownloadPersonalBestActivity(
            VirtualPartnerData virtualPartner, CancellationToken token)
        {
            return (await DownloadVirtualPartnersActivities(new[] {virtualPartner}, token)).FirstOrDefault();
        }

        /// <summary>
        /// Task.WhenAll returns results in input order, and a single failed request faults the
        /// whole await.
        /// </summary>
        private static async Task<List<VirtualPartnerActivityData>> DownloadVirtualPartnersActivities(
            IEnumerable<VirtualPartnerData> virtualPartners, CancellationToken token)
        {
            var virtualPartnerActivitiesTasks = virtualPartners.Select(virtualPartner =>
                new ApiOperationGetVirtualPartnerActivity(virtualPartner.ActivityId).SendAsync(token, false));
            return (await Task.WhenAll(virtualPartnerActivitiesTasks)).ToList();
        }
    }

    /// <summary>
    /// Collects partner and activity pairs and tracks whether every pair was complete and unique.
    /// </summary>
    public class VirtualPartnerResult
    {
        /// <summary>
        /// Keys use VirtualPartnerData equality; a repeated key keeps its first value.
        /// </summary>
        readonly ConcurrentDictionary<VirtualPartnerData, VirtualPartnerActivityData> partnerDataAndActivities =
            new ConcurrentDictionary<VirtualPartnerData, VirtualPartnerActivityData>();

        /// <summary>
        /// Builds a new dictionary on each access and leaves out the pairs with a null activity.
        /// </summary>
        public Dictionary<VirtualPartnerData, VirtualPartnerActivityData> Data =>
            partnerDataAndActivities.Where(k => k.Value != null).ToDictionary(k => k.Key, k => k.Value);

        /// <summary>
        /// A null activity or a duplicate partner sets IsValid false. The null is still stored, but
        /// Data hides it.
        /// </summary>
        public void Add(VirtualPartnerData partnerData, VirtualPartnerActivityData activityApiData)
        {
            if (activityApiData == null)
            {
                IsValid = false;
            }

            if (!partnerDataAndActivities.TryAdd(partnerData, activityApiData))
            {
                IsValid = false;
            }
        }

        /// <summary>
        /// Starts true; nothing sets it back once it is false.
        /// </summary>
        public bool IsValid { get; private set; } = true;
    }
}
