/*
 * Abstract dashboard tile that pages through RouteDetailView pages grouped in tabs, with an All
 * Routes button under the tile and a My Route tab added after the subclass's own tabs. Awake
 * attaches a RouteTileViewController, which supplies the selected route and triggers riders-count
 * refreshes. Whenever the still page changes or pages finish processing, the route on screen is
 * passed to the controller as the selected route. Subclasses give the tab buttons, the default and
 * My Route tab ids, and fill each page through SetPageData, using UpdateMyRouteTab for My Route.
 */
using System;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Dashboard.DashboardTile;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.RouteDetail
{
	public abstract class RouteTileView : DashboardTileView
	{
		/// <summary>
		/// Tab ids used by the regular tile; the trial tile uses RouteSelectionType values instead.
		/// </summary>
		public enum TabType
		{
			Recommended,
			MyRoute
		}
		
		/// <summary>
		/// Gap between the tile background and the All Routes button: added to the tile height and
		/// taken off the background height.
		/// </summary>
		private const float Space = 10f;

		/// <summary>
		/// Re-raises the watch button event of each page this tile creates, carrying the route id.
		/// </summary>
		public UnityEvent<int> WatchButtonClicked = new UnityEvent<int>(); 
		public System.Action ChangeRouteButtonAction { private get; set; }
		public DialogsView DialogsView { private get; set; }
		protected RouteTileViewController Controller { get; private set; }
		
		private UIButton selectRouteButton;

		protected abstract int MyRouteTabId();
		protected abstract int DefaultTabId();
		protected abstract void InitTabButtons();

		public void ProcessTabPages(TabType tab)
		{
			ProcessTabPages((int)tab, 0, false);
		}
		
		protected override void Awake()
		{
			base.Awake();
			// Added in Awake so that Initialize can already read Controller.IsRouteSelected.
			Controller = AddComponent<RouteTileViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			selectRouteButton = ButtonFactory.CreateBlue(
				transform,
				I18n.Dashboard.Get("allRoutes"),
				null,
				ButtonSize.Plain,
				ButtonStyle.Plain);
			selectRouteButton.name = "selectRouteButton";
			selectRouteButton.OnClick.AddListener(() => ChangeRouteButtonAction?.Invoke());
			InitTabButtons();
			// My Route comes after the subclass tabs and stays hidden while no route is selected.
			AddTabButton(I18n.Dashboard.Get("myRoute"));
			SetTabButtonVisibility(MyRouteTabId(), Controller.IsRouteSelected);
			ShowTab(DefaultTabId(), false);
			// Settling on a page makes its route the selected one.
			PageView.OnStillPageChanged.AddListener(call => ChangeSelectedRoute());
		}

		public static RouteTileView Create(Transform transform, bool isTrial)
		{
			RouteTileView result;
			if (isTrial)
				result = UIRect.Create<RouteTileTrialView>(transform, "RouteTrialTile");
			else
				result = UIRect.Create<RouteTileRegularView>(transform, "RouteRegularTile");
			return result;
		}
		
		public override void SetSizeByVisibleTile(Vector2 size)
		{
			// Grows the visible tile by the button and gap; a 300x200 tile with a 40-high button
			// becomes 300x250.
			Size = new Vector2(size.x, size.y + selectRouteButton.Height + Space);
		}

		public void ShowMyRoute()
		{
			if(Controller.IsRouteSelected)
			{
				SetTabButtonVisibility(MyRouteTabId(), true);
				// The tab is made visible before switching, since it may have been hidden at
				// Initialize.
				ShowTab(MyRouteTabId(), true);
			}
		}

		public void RefreshRidersCount()
		{
			// Only the current page refreshes; with no pages there is nothing to refresh.
			if (PageView.PageCount > 0)
				((RouteDetailView)CurrentPage).RefreshRidersCount();
		}

		protected override void OnPageChanged(int pageId)
		{
			base.OnPageChanged(pageId);
			// Flags a riders-count refresh so the new page gets its count on the controller's next
			// Update.
			Controller.NeedsRidersCountRefresh();
		}

		protected void UpdateMyRouteTab(RouteDetailView view)
		{
			// The waiting screen stays up while the selected route's detail loads; the page is
			// filled in the success callback and the screen hidden in the final one.
			WaitingScreen(true);
			Controller.UpdateSelectedRouteDetail(
				() => view.UpdateData(Controller.SelectedRoute),
				() => WaitingScreen(false));
		}
		
		private void ChangeSelectedRoute()
		{
			if(CurrentPage == null)
				return;
			
			var detailView = (RouteDetailView) CurrentPage;
			// The selection is marked persistent only when the My Route tab is current.
			Controller.SetSelectedRoute(detailView.RouteInfo, CurrentTabId == MyRouteTabId());
		}

		protected override void OnTabChange(int tabId, bool silent)
		{
			ProcessTabPages(tabId, 0, silent);
		}

		protected override void OnPagesProcessed()
		{
			ChangeSelectedRoute();
		}

		protected override void LayoutPageControl()
		{
			PageControl.Width = Width;
			PageControl.Bottom = BackgroundImageView.Bottom;
		}

		protected override void LayoutBackground()
		{
			BackgroundImageView.Width = Width;
			// The background stops above the button and gap, so the page control placed at its
			// bottom sits above the button.
			BackgroundImageView.Height = Height - selectRouteButton.Height - Space;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			selectRouteButton.CenterX = Width * 0.5f;
			selectRouteButton.Bottom = Height;
		}
		
		protected override TilePageView CreatePage(int tabId, TilePageView recyclablePage)
		{
			// An existing RouteDetailView is reused as it is, since its listeners and dialogs view
			// were wired when it was created.
			if (recyclablePage is RouteDetailView)
				return recyclablePage;
			var page = UIRect.Create<RouteDetailView>();
			page.WatchButtonClicked.AddListener(routeId => WatchButtonClicked.Invoke(routeId));
			page.NeedsRidersCountRefresh = Controller.NeedsRidersCountRefresh;
			page.DialogsView = DialogsView;
			return page;
		}

		protected override void Navigation(UINavigation navigation, NavBox surroundings = null)
		{
			base.Navigation(navigation, surroundings);
			
			var tileButtonNode = navigation.Add(selectRouteButton.ButtonComponent);
			var (left, right, tabs, firstTabNode, lastTabNode, pagesNodes) = GetBaseNodes(navigation);
			
			
			// The All Routes button sits below the pages in navigation: up goes to the bottom page
			// node, and left and right use the tile's nodes, falling back to the surrounding ones.
			tileButtonNode
				.Left(left ?? surroundings?.Left)
				.Right(right ?? surroundings?.Right)
				.Up(pagesNodes.Bottom ?? surroundings?.Top)
				.Down(surroundings?.Bottom);
			pagesNodes.Bottom?.Down(tileButtonNode);
			
		}

		protected override NavBox NavBox(UINavigation navigation)
		{
			var nodes = base.NavBox(navigation);
			
			var tileButtonNode = navigation.Add(selectRouteButton.ButtonComponent);
			// The button takes the place of the bottom edge of the tile's box, so navigation
			// entering from below lands on it.
			return new NavBox(
				nodes.Top,
				nodes.Right,
				tileButtonNode,
				nodes.Left);
		}

		public override object AnalyticsContentId()
		{
			try
			{
				// Any failure here, such as having no current page, is logged and gives an empty
				// content id.
				var ri = ((RouteDetailView) PageView.GetCurrentPage()).RouteInfo;
				return ri.Id.ToString();
			}
			catch (Exception e)
			{
				log.Warn(e, "Cannot obtain route info");
				return string.Empty;
			}
		}
	}
}
