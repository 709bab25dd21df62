/*
 * Supplies route data to a route tile and keeps its selected route in step with other tiles
 * through the messenger. It lazily builds the filtered recommendation list, looks up trial routes
 * and loads route details for the My Route tab. Every 30 seconds, or sooner on request, it tells
 * the view to refresh its riders count. Selections it publishes are remembered so its own message
 * is skipped when it comes back, while selections from elsewhere load that route and switch the
 * tile to My Route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Dashboard.Enums;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RouteDetail
{
	public class RouteTileViewController : ViewController, IHandle<RecommendedRoutesRefreshedMessage>, IHandle<RouteSelectedMessage>
	{
		public RouteInfoData SelectedRoute;

		public List<RouteRecommendationData> RecommendedRoutes
		{
			// Built on first read from the manager's list, and replaced when a matching refresh
			// message arrives.
			get { return recommendedRoutes ?? (recommendedRoutes = FilterRecommendedRoutes(routeManager.GetRecommended())); }
		}

		/// <summary>
		/// A selected route id of 0 or less means no route is selected.
		/// </summary>
		public bool IsRouteSelected => GetSelectedRouteId() > 0;

		private RouteManager routeManager;
		private IUserManager userManager;
		private RouteTileView view;

		private readonly TimeSpan ridersCountRefreshInterval = TimeSpan.FromSeconds(30);
		private TimeSpan ridersCountRefreshLastCheck = TimeSpan.Zero;
		private List<RouteRecommendationData> recommendedRoutes;
		private bool needsRidersCountRefresh;
		/// <summary>
		/// Messages this controller published, kept until they return through Handle so it can skip
		/// its own.
		/// </summary>
		private readonly List<RouteSelectedMessage> sentSelectedRouteMessages = new List<RouteSelectedMessage>();

		public void NeedsRidersCountRefresh()
		{
			needsRidersCountRefresh = true;
		}

		protected override void Awake()
		{
			base.Awake();

			routeManager = IoC.Get<RouteManager>();
			userManager = IoC.Get<IUserManager>();
			view = GetComponent<RouteTileView>();
		}

		protected void Update()
		{
			var time = TimeSpan.FromSeconds(Time.time);
			// Time.time counts from startup and the last check starts at zero, so the first timed
			// refresh comes after 30 seconds; any refresh, timed or requested, restarts the
			// interval.
			if (time > ridersCountRefreshLastCheck + ridersCountRefreshInterval)
				NeedsRidersCountRefresh();
			
			if (needsRidersCountRefresh)
			{
				view.RefreshRidersCount();
				needsRidersCountRefresh = false;
				ridersCountRefreshLastCheck = time;
			}
			
		}

		private int GetSelectedRouteId() => userManager.GetRemoteSettings().GetSelectedRouteId();

		public void UpdateSelectedRouteDetail(Action success, Action final)
		{
			UpdateRouteDetail(GetSelectedRouteId(), success, final);
		}

		private void UpdateRouteDetail(int routeId, Action success, Action final)
		{
			routeManager.GetRouteDetailCachedOrFresh(routeId, detail =>
				{
					// SelectedRoute is set before success runs, so the success callback can read
					// it.
					SelectedRoute = detail.RouteInfo;
					success?.Invoke();
				}, final);
		}

		private static List<RouteRecommendationData> FilterRecommendedRoutes(IReadOnlyList<RouteRecommendationData> list)
		{
			// Drops entries with reason 0, featured and friend recommendations, and routes with id
			// 0.
			return list.Where(r => r.Reason != 0
				&& r.Reason != RecommendationType.Featured
				&& r.Reason != RecommendationType.Friend
				&& r.Route.Id != 0).ToList();
		}

		private RouteInfoData GetRoute(int routeId) => routeManager.GetRouteInfo(routeId);
		
		public RouteInfoData GetTrialRoute(RouteSelectionType type, int index)
		{
			var trialRoutes = DefaultRoute.GetTrialRoutes(type);
			if (index < trialRoutes.Length)
				return GetRoute(trialRoutes[index]);

			return null;
		}

		public void Handle(RecommendedRoutesRefreshedMessage message)
		{
			if (IsDestroyed)
				return;
			// Only a regular tile showing the Recommended tab takes the new list and rebuilds its
			// pages; otherwise the message is ignored and the cached list kept.
			if (view is RouteTileRegularView && view.CurrentTabId == (int)RouteTileView.TabType.Recommended)
			{
				recommendedRoutes = FilterRecommendedRoutes(message.RecommendedRoutes);
				view.ProcessTabPages(RouteTileView.TabType.Recommended);
			}
		}

		public void SetSelectedRoute(RouteInfoData route, bool persistent)
		{
			var message = new RouteSelectedMessage(route.Id, route, persistent);
			sentSelectedRouteMessages.Add(message);
			messenger.PublishOnUIThread(message);
		}
		
		public void Handle(RouteSelectedMessage message)
		{
			if (IsDestroyed)
				return;
			// A message this controller published is removed from the list and ignored, so the
			// tile does not reload its own selection.
			if (sentSelectedRouteMessages.Remove(message))
				return;
			
			// A selection from elsewhere loads that route, then shows and switches to My Route;
			// ids of 0 or less are ignored.
			if (message.RouteId > 0)
			{
				view.WaitingScreen(true);
				UpdateRouteDetail(message.RouteId, () => view.ShowMyRoute(), () => view.WaitingScreen(false));
			}
		}
	}
}
