/*
 * Decides which routes the list view shows and in what order. Routes come either from a category
 * through LoadRoutes(int), which reads the route manager's cache and is later updated by
 * RoutesInfoRefreshedMessage for that category, or from a name search; categoryId -1 marks search
 * mode. Both paths go through LoadRoutes(list), which keeps only AR routes for users on a new-user
 * trial. UpdateView then sorts by routeOrderType and routeOrder and hands the result to the view.
 * Order changes are saved in the route manager and reported to the analytics builder, and Start
 * restores the last saved filter before the first update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Analytics;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.UI.ListView;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;

namespace Sydenor.UI.ChangeRoute.Routes {

public class RoutesListViewController : ViewController, IHandle<RoutesInfoRefreshedMessage>, ILastSelectedRouteFilter {
	private const int                         RouteSearchMinimumLength = 3;
	/// <summary>
	/// Sentinel category id for search mode; TryApplyLastSelectedFilter only restores saved
	/// category ids greater than it.
	/// </summary>
	private const int                         SearchModeCategoryId     = -1;
	private       Backend.Route.RouteManager  routeManager;
	private       IUserSubscriptionManager    userSubscriptionManager;
	private       UserData                    user;
	private       RoutesListViewBase          view;
	private       ICategoryRouteSelectionAnalytics categoryRouteSelectionAnalytics;

	/// <summary>
	/// Starts in search mode, so nothing is listed until a category is loaded or a search returns.
	/// </summary>
	private         int              categoryId = SearchModeCategoryId;
	private         RouteOrder       routeOrder;
	private         RouteOrderType   routeOrderType = RouteOrderType.Rating;

	private         string                                    searchKey;
	/// <summary>
	/// At most one search request runs at a time; text typed meanwhile is held in searchKey.
	/// </summary>
	private         Task<IReadOnlyList<RouteInfoData>>        searchTask;
	private         IReadOnlyList<RouteInfoData>              routes;


	public                  Action                 FindRoutesFinishedAction { get; set; }
	/// <summary>
	/// Counts routes after the trial filter, before sorting.
	/// </summary>
	public int RoutesCount => routes?.Count         ?? 0;
	public bool             IsInSearchMode => categoryId == SearchModeCategoryId;

	protected override void Awake() {
		base.Awake();

		view = GetComponent<RoutesListViewBase>();

		routeManager = IoC.Get<Backend.Route.RouteManager>();
		user = IoC.Get<IUserManager>().GetUser();
		userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();

		categoryRouteSelectionAnalytics = IoC.Get<ICategoryRouteSelectionAnalytics>();
	}

	protected override void Start() {
		base.Start();

		view.UnitSystem = user.UnitSystem;
		TryApplyLastSelectedFilter();
		UpdateView();
	}

	public void ChangeRouteOrder(RouteOrder order) {
		// The choice is saved and reported even when it is unchanged; only the re-sort is skipped.
		routeManager.SaveLastSelectedRouteOrder(order);
		categoryRouteSelectionAnalytics.WithOrderType(order);

		if (routeOrder == order) {
			return;
		}

		routeOrder = order;
		UpdateView();
	}

	public void ChangeRouteOrderType(RouteOrderType orderType) {
		routeManager.SaveLastRouteOrderType(orderType);
		categoryRouteSelectionAnalytics.WithOrderBy(orderType);

		if (routeOrderType == orderType) {
			return;
		}

		routeOrderType = orderType;
		UpdateView();
	}

	public void LoadRoutes(int categoryId) {
		categoryRouteSelectionAnalytics
			.WithCategoryId(categoryId)
			.WithArFirst(user.IsNewUserTrial(userSubscriptionManager.UserSubscription))
			.WithArOnly(user.IsNewUserTrial(userSubscriptionManager.UserSubscription));

		this.categoryId = categoryId;

		if (categoryId != SearchModeCategoryId) {
			// refreshing means the manager is fetching this category; with an empty cache the
			// indicator stays on until Handle receives the refreshed list.
			var routes = routeManager.GetRoutesInfo(categoryId, out bool refreshing);
			LoadRoutes(routes);

			if (routes.Count == 0 && refreshing) {
				view.ShowWaitingIndicator(true);
			}
		}
		else {
			// Search mode clears the list until a search returns results.
			LoadRoutes(null);
		}
	}

	public bool TryApplyLastSelectedFilter() {
		// Reports the current order first, so analytics has values even when no saved filter
		// exists.
		categoryRouteSelectionAnalytics
			.WithOrderType(routeOrder)
			.WithOrderBy(routeOrderType);

		var lastSelectedFilter = routeManager.GetLastSelectedRouteFilter();
		if (lastSelectedFilter == null) {
			return false;
		}

		bool filterApplied = false;
		if (lastSelectedFilter.RouteOrder.HasValue && routeOrder != lastSelectedFilter.RouteOrder.Value) {
			routeOrder = lastSelectedFilter.RouteOrder.Value;
			filterApplied = true;
		}

		if (lastSelectedFilter.RouteOrderType.HasValue && routeOrderType != lastSelectedFilter.RouteOrderType.Value) {
			routeOrderType = lastSelectedFilter.RouteOrderType.Value;
			filterApplied = true;
		}

		// Only a saved category id of 0 or more that differs from the current one is loaded;
		// search mode is never restored.
		if (lastSelectedFilter.CategoryId.HasValue && lastSelectedFilter.CategoryId.Value > SearchModeCategoryId &&
		    categoryId != lastSelectedFilter.CategoryId.Value) {
			LoadRoutes(lastSelectedFilter.CategoryId.Value);
			filterApplied = filterApplied || lastSelectedFilter.CategoryId.Value != SearchModeCategoryId;
		}

		if (filterApplied) {
			categoryRouteSelectionAnalytics
				.WithOrderType(routeOrder)
				.WithOrderBy(routeOrderType);
		}

		return filterApplied;
	}

	private void LoadRoutes(IReadOnlyList<RouteInfoData> routes) {
		// Trial users see AR routes only; a null list stays null.
		this.routes = user.IsNewUserTrial(userSubscriptionManager.UserSubscription)
			? routes?.Where(r => r.IsAr).ToList()
			: routes;

		UpdateView();
	}

	public void SearchRoutes(string routeName) {
		// Example: "ab" clears the grid and shows the hint, while "abc" starts a search.
		if (string.IsNullOrEmpty(routeName) || routeName.Length < RouteSearchMinimumLength) {
			view.UpdateView(null);
			view.ShowEnter3OrMoreCharactersLabel(true);
			return;
		}

		view.ShowEnter3OrMoreCharactersLabel(false);
		view.ShowWaitingIndicator(true);

		SearchRoutesAsync(routeName).AsyncCall();
	}

	private async Task SearchRoutesAsync(string routeName) {
		if (routeName == null || routeName.Length < RouteSearchMinimumLength) {
			return;
		}

		// searchKey is updated even while a request is running, so the newest text is the one
		// searched next.
		searchKey = routeName;
		categoryId = SearchModeCategoryId;

		// If a request is running, no new one starts; when it finishes, the check below starts a
		// search for the latest key. Example: "alp" is running, "alpe" arrives and is only stored,
		// then after "alp" results are shown, SearchRoutes("alpe") follows.
		if (searchTask == null || searchTask.IsCompleted) {
			var searchFilter = new RouteSearchFilter
			{
				Name = routeName,
				ArFirst = true,
				SupportsAr = user.IsNewUserTrial(userSubscriptionManager.UserSubscription)
			};
			searchTask = routeManager.SearchRoutes(searchFilter, CancellationToken.None);
			var foundRoutes = await searchTask;

			// The view may have been destroyed while the request was awaited.
			if (view.IsDestroyed()) {
				return;
			}

			// A category may have been selected while the search was awaited.
			if (IsInSearchMode == false) {
				return;
			}

			routes = foundRoutes;

			UpdateView();

			if (routeName.Equals(searchKey) == false) {
				SearchRoutes(searchKey);
			}
		}

		// Also invoked when no request was started because one was already running.
		FindRoutesFinishedAction?.Invoke();
	}

	public void Handle(RoutesInfoRefreshedMessage message) {
		if (IsDestroyed) {
			return;
		}

		// Messages for other categories are ignored; in search mode categoryId is -1.
		if (categoryId != message.CategoryId) {
			return;
		}

		// A null list keeps the current routes but still hides the indicator.
		if (message.RoutesInfo != null) {
			LoadRoutes(message.RoutesInfo);
		}

		view.ShowWaitingIndicator(false);
	}

	public float GetRouteProgress(RouteInfoData route) {
		return routeManager.GetRouteProgress(route);
	}

	private void UpdateView() {
		if (view.IsDestroyed()) {
			return;
		}

		// ToList runs the sort once before the view copies the result.
		view.UpdateView(GetSortedRoutes()?.ToList());
	}

	private IEnumerable<RouteInfoData> GetSortedRoutes() {
		if (routes == null) {
			return null;
		}

		switch (routeOrderType) {
			case RouteOrderType.Name:
				return routeOrder == RouteOrder.Ascending ? routes.OrderBy(r => r.Name) : routes.OrderByDescending(r => r.Name);
			case RouteOrderType.Distance:
				return routeOrder == RouteOrder.Ascending ? routes.OrderBy(r => r.Length) : routes.OrderByDescending(r => r.Length);
			case RouteOrderType.Rating:
				// RatingCount breaks ties, highest count first, in both directions.
				return routeOrder == RouteOrder.Ascending ? routes.OrderByDescending(r => r.Rating).ThenByDescending(r => r.RatingCount) : routes.OrderBy(r => r.Rating).ThenByDescending(r => r.RatingCount);
			case RouteOrderType.Riders:
				return routeOrder == RouteOrder.Ascending ? routes.OrderBy(r => r.OnlineUsers) : routes.OrderByDescending(r => r.OnlineUsers);
			case RouteOrderType.MaxGrade:
				return routeOrder == RouteOrder.Ascending ? routes.OrderBy(r => r.MaxSlope) : routes.OrderByDescending(r => r.MaxSlope);
			case RouteOrderType.Duration:
				return routeOrder == RouteOrder.Ascending ? routes.OrderBy(r => r.EstimatedTime) : routes.OrderByDescending(r => r.EstimatedTime);
			default:
				// Unlisted order types keep the source order.
				return routes;
		}
	}
}
}
