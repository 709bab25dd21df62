/*
 * Resolves route ids to RouteInfoData, taking routes from routeManager's cache first and fetching
 * details for the rest. At most 10 uncached ids are fetched, and at most four requests run at a
 * time. Each request waits at most 1 second, and the whole fetch phase is bounded by 3 seconds.
 * Cached routes come first in the result, followed by fetched ones. Ids that fail, time out or
 * exceed the cap are dropped without any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;
using NLog;

namespace Sydenor.Backend.Route.RouteCollection
{
    public class RoutesInfoRetriever
    {
        /// <summary>
        /// Uncached ids past this limit are neither fetched nor returned.
        /// </summary>
        private const int MaxRequests = 10;

        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan MaxTotalTimeout = TimeSpan.FromSeconds(3);
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IRouteManager routeManager;

        public RoutesInfoRetriever(IRouteManager routeManager)
        {
            this.routeManager = routeManager;
        }

        public async Task<List<RouteInfoData>> GetRoutesAsync(IEnumerable<int> routeIds)
        {

            // Removing duplicates first stops the same route from being added or fetched twice.
            routeIds = routeIds.Distinct();

            var routesInfo = new List<RouteInfoData>();
            var routeIdsToRetrieve = new List<int>();

            foreach (var routeId in routeIds)
            {
                var cachedRoute = routeManager.GetRouteInfo(routeId);
                if (cachedRoute != null)
                {
                    routesInfo.Add(cachedRoute);
                }
                else if(routeIdsToRetrieve.Count < MaxRequests)
                {
                    routeIdsToRetrieve.Add(routeId);
                }
            }

            // The 3-second budget starts when the source is created, so it covers only the API
            // phase.
            using (var cts = new CancellationTokenSource(MaxTotalTimeout))
            {
                var retrievedRoutesInfo = await RetrieveRoutesInfoFromApiAsync(routeIdsToRetrieve, cts.Token);
                routesInfo.AddRange(retrievedRoutesInfo);
            }

            return routesInfo;
        }

        /// <summary>
        /// Runs a sliding window of tasks. Once more than three are pending, the oldest is awaited
        /// before the next one starts. Cancellation only stops new enqueues and further waiting;
        /// requests already running are not aborted.
        /// </summary>
        private async Task<List<RouteInfoData>> RetrieveRoutesInfoFromApiAsync(List<int> routeIdsToRetrieve, CancellationToken ct)
        {
            var result = new List<RouteInfoData>();

            var tasks = new Queue<Task<RouteInfoData>>();

            foreach (var routeId in routeIdsToRetrieve)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }


                tasks.Enqueue(TryGetRouteInfoAsync(routeId));


                // Enqueuing the fourth task makes the count 4, so the oldest is awaited, leaving
                // three pending before the next id is enqueued.
                if (3 < tasks.Count)
                {
                    var taskResult = await tasks.Dequeue();
                    if (taskResult != null)
                    {
                        result.Add(taskResult);
                    }
                }
            }

            // Keeps awaiting the remaining tasks in order until the budget runs out.
            while(0 < tasks.Count && !ct.IsCancellationRequested)
            {
                var taskResult = await tasks.Dequeue();

                if(taskResult != null)
                {
                    result.Add(taskResult);
                }
            }

            // Once the budget has expired, leftover tasks are not awaited. Only those that already
            // completed successfully with a non-null route are kept.
            while(0 < tasks.Count)
            {
                var task = tasks.Dequeue();

                if(task.IsCompletedSuccessfully && task.Result != null)
                {
                    result.Add(task.Result);
                }
            }

            return result;
        }

        /// <summary>
        /// Never throws: an exception is logged at Info level and turned into null, so one failed
        /// route does not stop the others.
        /// </summary>
        private async Task<RouteInfoData> TryGetRouteInfoAsync(int routeId)
        {
            try
            {
                // A null detail, whatever its cause, becomes null through the ?. access below.
                var routeDetail = await routeManager.GetRouteDetailAsync(routeId)
                    .TimeoutAfter(RequestTimeout, throwOnTimeout: false);

                return routeDetail?.RouteInfo;
            }
            catch(Exception ex)
            {
                Log.Info($"Failed to retrieve {routeId}: {ex.Message}");
                return null;
            }
        }
    }
}
