/*
 * Shows routes as a grid built from list rows: each row is a recycled item holding one route view
 * per column, and the column count comes from the current width. The controller component added in
 * Awake filters and sorts routes and passes them to UpdateView, which copies them, reloads the
 * rows and scrolls to the top. One info label is shared by the "no routes found" and "enter 3 or
 * more characters" messages, and a waiting indicator sits on top of the grid. Subclasses supply
 * the concrete route view and may change its size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;


namespace Sydenor.UI.ChangeRoute.Routes {

public abstract class RoutesListViewBase : UIListView, IListViewDataSource {
	private const string ItemRecycleId          = "RecycleId";
	protected const int  HorizontalSpace        = 24;
	protected const int  VerticalSpace          = 24;

	/// <summary>
	/// Null means nothing is loaded, and GetRowCount then reports zero rows.
	/// </summary>
	private         List <RouteInfoData> routes = null;
	/// <summary>
	/// Cached column count: GetSectionCount refreshes it at the start of each reload, and
	/// LayoutChildren compares it with the width-based value to detect a resize.
	/// </summary>
	private         int                  columnCount;

	private UIWaitingIndicatorView waitingIndicator;
	private UILabel                infoLabel;

	public RoutesListViewController Controller { get; private set; }
	public Action<int>              RouteSelected { get; set; }

	public UnitSystem UnitSystem { get; set; }

	protected override void Awake() {
		base.Awake();

		Controller = this.AddComponent<RoutesListViewController>();
	}

	protected override void Initialize() {
		base.Initialize();

		UnitSystem = UnitSystem.Metric;
		DataSource = this;
		columnCount = GetColumnCount();
		ListViewFactory.SetStyle(this);

		infoLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
		infoLabel.Text = I18n.Route.Get("noRoutesFoundLabel");
		infoLabel.Active = false;

		waitingIndicator = Create<UIWaitingIndicatorView>(transform);
		waitingIndicator.SetTarget(this);
	}

	public void ShowWaitingIndicator(bool show) {
		if (show) {
			waitingIndicator.Show();
			// The waiting indicator and the info label are never shown together, so starting to
			// wait hides the label.
			ShowNoRoutesFoundLabel(false);
		}
		else {
			waitingIndicator.Hide();
		}
	}

	public void ShowNoRoutesFoundLabel(bool show) {
		// The text is set again each time because the same label may have been showing the search
		// hint.
		infoLabel.Text = I18n.Route.Get("noRoutesFoundLabel");
		infoLabel.Active = show;
	}

	public void ShowEnter3OrMoreCharactersLabel(bool show) {
		infoLabel.Text = I18n.Route.Get("enter3OrMoreCharactersLabel");
		infoLabel.Active = show;
	}

	protected override void LayoutChildren() {
		base.LayoutChildren();
		// A width change that alters the column count needs a reload, because every row's contents
		// depend on columnCount.
		if (columnCount != GetColumnCount()) {
			ReloadData();
		}

		infoLabel.Size = Size;
		infoLabel.Layout();
	}

	public void UpdateView(IEnumerable<RouteInfoData> routes) {
		// A private copy is kept, so later changes to the caller's sequence do not alter rows that
		// are already built.
		this.routes = routes != null ? new List<RouteInfoData>(routes) : null;

		// The label is only hidden here, never shown, so an empty or null list keeps whatever
		// label state the caller set.
		if (!this.routes.IsNullOrEmpty()) {
			infoLabel.Active = false;
		}

		ReloadData();
		ScrollToTop(false);
		ShowWaitingIndicator(false);
	}
	// ----------- IListViewDataSource implementation -------------

	public int GetSectionCount(UIListView listView) {
		// Recomputed at the start of a reload so GetRowCount and GetItem use the same column count
		// throughout it.
		columnCount = GetColumnCount();
		return 1;
	}

	public int GetRowCount(UIListView listView, int section) {
		if (routes == null) {
			return 0;
		}

		// Partial rows round up: 7 routes in 3 columns give Ceiling(2.33) = 3 rows.
		return (int)Math.Ceiling((float)routes.Count / columnCount);
	}

	public UIListViewItem GetItem(UIListView listView, int section, int row) {
		RouteViewsListViewItem item = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;

		if (item == null) {
			item = Create<RouteViewsListViewItem>();
			item.RecycleId = ItemRecycleId;
			item.AutoDestroy = true;
			item.Space = HorizontalSpace;
		}

		// A recycled item may have been built for another column count, so route views are added
		// or destroyed until it has exactly columnCount.
		while (item.Count < columnCount) {
			RouteViewBase routeView = GetRouteView();
			routeView.Size = new Vector2(RouteViewWidth, RouteViewHeight);
			item.Add(routeView);
			item.NeedsLayoutChildren = true;
		}

		while (item.Count > columnCount) {
			RouteViewBase routeView = item.GetLast();
			UnityEngine.Object.Destroy(routeView.gameObject);
			item.Remove(routeView);
			item.NeedsLayoutChildren = true;
		}

		// Example: row 2 with 3 columns covers indexes 6, 7 and 8; with 7 routes only index 6 is
		// filled and the other two views are hidden.
		int firstColumnIndex = row * columnCount;

		for (int i = 0; i < columnCount; i++) {
			int index = firstColumnIndex + i;
			RouteViewBase routeView = item.Get(i);

			if (index < routes.Count) {
				routeView.Hidden = false;
				SetRouteViewData(routeView, routes[index]);
			}
			else {
				routeView.Hidden = true;
			}
		}

		return item;
	}

	public void UpdateItem(UIListView listView, int section, int row) {
	}

	public float GetItemHeight(UIListView listView, int section, int row) {
		return RouteViewHeight + VerticalSpace;
	}

	public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy) {
		autoDestroy = true;
		return null;
	}

	public float GetHeaderHeight(UIListView listView, int section) {
		return 0;
	}

	public int GetColumnCount() {
		// HorizontalSpace / 2 is integer division (12). Example: width 900 with desktop cards
		// gives 900 / 296 = 3 columns; Max keeps at least one column when the view is narrower
		// than a card.
		return Mathf.Max((int)(Width / (RouteViewWidth + HorizontalSpace / 2)), 1);
	}
	// ------------------------------------------

	protected abstract RouteViewBase GetRouteView();
	public virtual  int              RouteViewWidth  { get; } = 284;
	public virtual  int              RouteViewHeight { get; } = 188;

	private void SetRouteViewData(RouteViewBase routeView, RouteInfoData route) {
		// Route views are reused across rows, so old listeners must go, or one click would select
		// the route previously shown in this view as well.
		routeView.OnClick.RemoveAllListeners();
		// The lambda captures this route and reports its Id, not the row or column position.
		routeView.OnClick.AddListener(delegate { RouteSelected?.Invoke(route.Id); });

		routeView.SetName(route.Name);
		routeView.SetLength(route.Length, UnitSystem);
		routeView.SetSlope(route.AvgSlope, route.MaxSlope);
		// Progress comes from the route manager through the controller.
		routeView.SetProfile(route.Profile, Controller.GetRouteProgress(route));
		routeView.SetBackground(route.VideoScreen);
		routeView.SetFlag(route.CountryCode);
		routeView.SetClimb(route.Upclimb, UnitSystem);
		routeView.SetLiveSegments(route.LiveSegmentsCount);
		routeView.SetOnlineUsers(route.OnlineUsers);
		routeView.SetEstimatedTime(route.EstimatedTime);

		var maxVideoQuality = MaxVideoQuality(route);
		routeView.SetVideoQuality(maxVideoQuality);

		routeView.SetRating(route.Rating);
		routeView.SetARFlag(route.IsAr);
		routeView.SetCoins(route.CoinsForCompletion);
	}

	/// <summary>
	/// Returns 0 when the route has no video, otherwise the highest Quality among its videos.
	/// </summary>
	private static int MaxVideoQuality(RouteInfoData route) {
		if (!route.HasVideo) {
			return 0;
		}
		return route.Videos.Max(v => v.Quality);
	}
}
}
