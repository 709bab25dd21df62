/*
 * Builds named route collections (favorites, downloaded, unfinished and challenge) by collecting
 * route ids from the video, user and challenge managers. It then resolves those ids to
 * RouteInfoData through retrievers. Favorites go through FavoriteRoutesRetriever, and the other
 * types go through RoutesInfoRetriever, which prefers cached routes and caps API fetches.
 * GetCollectionAsync awaits the route list first, then derives the name and cover image from the
 * collection type and the routes. Any collection type other than these four raises
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.RouteCollection
{
    public class RouteCollectionManager : IRouteCollectionManager
    {
        private readonly IRouteManager routeManager;
        private readonly RouteVideoManager routeVideoManager;
        private readonly IUserManager userManager;
        private readonly IChallengeManager challengeManager;
        private readonly RoutesInfoRetriever routesInfoRetriever;
        private readonly FavoriteRoutesRetriever favoriteRoutesRetriever;

        public RouteCollectionManager(
            IRouteManager routeManager,
            RouteVideoManager routeVideoManager,
            IUserManager userManager,
            IChallengeManager challengeManager,
            IEventAggregator messenger)
        {
            this.routeManager = routeManager;
            this.routeVideoManager = routeVideoManager;
            this.userManager = userManager;
            this.challengeManager = challengeManager;

            // Both retrievers are built here from the same routeManager rather than being
            // injected.
            routesInfoRetriever = new RoutesInfoRetriever(routeManager);
            favoriteRoutesRetriever = new FavoriteRoutesRetriever(routeManager, messenger);
        }

        public async Task<RouteCollection> GetCollectionAsync(RouteCollectionType collectionType)
        {
            // Because this call happens inside an async method, an unknown type's
            // ArgumentException surfaces through the task that is returned.
            var routesInfo = await GetRoutesInfo(collectionType);
            return new RouteCollection
            {
                Name = GetCollectionName(collectionType),
                Routes = routesInfo,
                ImageURL = GetImageURL(routesInfo),
                Icon = GetIconURI(collectionType),
            };
        }

        /// <summary>
        /// The names are fixed English strings chosen by type.
        /// </summary>
        private static string GetCollectionName(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Favorites:
                    return "Favorites";

                case RouteCollectionType.Downloaded:
                    return "Downloaded";

                case RouteCollectionType.Unfinished:
                    return "Unfinished";

                case RouteCollectionType.Challenge:
                    return "Challenge";

                default:
                    throw new ArgumentException($"{nameof(GetCollectionName)} does not have behaviour for {collectionType}!");
            }
        }

        private Task<List<RouteInfoData>> GetRoutesInfo(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Favorites:
                    return GetFavoriteRoutesInfo();

                case RouteCollectionType.Downloaded:
                    return GetDownloadedRoutesInfo();

                case RouteCollectionType.Unfinished:
                    return GetUnfinishedRoutesInfo();

                case RouteCollectionType.Challenge:
                    return GetChallengesRoutesInfo();

                default:
                    throw new ArgumentException($"{nameof(GetRoutesInfo)} does not have behaviour for {collectionType}!");
            }
        }

        /// <summary>
        /// Returns the first route's VideoScreen that is not the empty string, in list order. An
        /// empty list, or one where every screen is empty, yields string.Empty.
        /// </summary>
        private string GetImageURL(List<RouteInfoData> routesInfo)
        {
            foreach (var routeInfo in routesInfo)
            {
                if(routeInfo.VideoScreen != string.Empty)
                {
                    return routeInfo.VideoScreen;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns string.Empty for every type.
        /// </summary>
        private string GetIconURI(RouteCollectionType collectionType)
        {
            return string.Empty;
        }

        private Task<List<RouteInfoData>> GetFavoriteRoutesInfo()
        {
            return favoriteRoutesRetriever.GetRoutesAsync();
        }

        private Task<List<RouteInfoData>> GetDownloadedRoutesInfo()
        {
            // Keeps only videos whose download status is Done. The query is lazy, so each status
            // is checked when the retriever enumerates the ids.
            var downloadedRouteIds = routeVideoManager.GetVideoInfos()
                .Where(v => routeVideoManager.GetVideoDownloadStatus(v.RouteId) == Video.RouteVideoDownloadStatus.Done)
                .Select(v => v.RouteId);

            return routesInfoRetriever.GetRoutesAsync(downloadedRouteIds);
        }

        private Task<List<RouteInfoData>> GetUnfinishedRoutesInfo()
        {
            // A route counts as unfinished when its stored last position is positive. For example,
            // {5: 1200, 7: 0} yields route 5 only. This query is also evaluated lazily, inside the
            // retriever.
            var unfinishedRouteIds = userManager.GetRemoteSettings().RouteLastPositions
                .Where(kvp => 0 < kvp.Value)
                .Select(kvp => kvp.Key);

            return routesInfoRetriever.GetRoutesAsync(unfinishedRouteIds);
        }

        private Task<List<RouteInfoData>> GetChallengesRoutesInfo()
        {
            // Collects route segments that are not finished, taken only from challenges the user
            // signed up for and has not completed. Distinct makes a route shared by several
            // challenges appear once.
            var challengesRouteIds = challengeManager.GetChallenges()
                .Where(c => c.IsSigned && !c.IsCompleted)
                .SelectMany(c => c.ChallengeSegments)
                .Where(cs => cs.SegmentTypeId == ChallengeSegmentType.Route && !cs.Finished)
                .Select(cs => cs.RouteId)
                .Distinct()
                .ToList();

            return routesInfoRetriever.GetRoutesAsync(challengesRouteIds);
        }
    }
}
