/*
 * Returns the routes of category 3 from the route manager. When the manager marks them outdated,
 * it waits up to one second for a routes-refreshed message of that category to supply a fresh
 * list. The constructor subscribes the instance to the event aggregator, so Handle sees every
 * refresh message. GetRoutesAsync creates a new completion source before it awaits, so a wait only
 * sees messages handled after that point. When the awaited result is null, because the timeout is
 * asked not to throw, an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Utils;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.RouteCollection
{
    public class FavoriteRoutesRetriever : IHandle<RoutesInfoRefreshedMessage>
    {
        private const int CategoryId = 3;
        
        private static readonly TimeSpan ApiTimeout = TimeSpan.FromSeconds(1);
        
        private readonly IRouteManager routeManager;
        
        /// <summary>
        /// Shared between GetRoutesAsync and Handle. TrySetResult ignores every result after the
        /// first, so only one refresh message feeds each wait.
        /// </summary>
        private TaskCompletionSource<List<RouteInfoData>> waitForMessageTsc = new TaskCompletionSource<List<RouteInfoData>>();

        public FavoriteRoutesRetriever(IRouteManager routeManager, IEventAggregator messenger)
        {
            this.routeManager = routeManager;
            
            messenger.Subscribe(this);
        }

        // Upon successful login for the first time, all routes are wiped.
        // That's why we have to wait for the fresh new routes before continue
        public async Task<List<RouteInfoData>> GetRoutesAsync()
        {
            var favoriteRoutes = routeManager
                .GetRoutesInfo(CategoryId, out bool areOutdated)
                .ToList();

            if (!areOutdated)
            {
                return favoriteRoutes;
            }

            waitForMessageTsc = new TaskCompletionSource<List<RouteInfoData>>();

            return await waitForMessageTsc.Task.TimeoutAfter(ApiTimeout, throwOnTimeout: false) ?? new List<RouteInfoData>();
        }

        public void Handle(RoutesInfoRefreshedMessage message)
        {
            if (message.CategoryId != CategoryId)
            {
                return;
            }
            
            waitForMessageTsc.TrySetResult(
                message.RoutesInfo.ToList());
        }
    }
}
