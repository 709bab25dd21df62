/*
 * A scrolling list that shows routes as a grid. Each row is a RouteViewsListViewItem holding one
 * RouteView per column, and the class acts as its own data source. RoutesFilterHeader is the
 * single section header. Its search events go to the RoutesListViewController component added in
 * Awake, which passes results back through UpdateView. A null list shows a retry error view, an
 * empty one shows a "no routes" message, and otherwise the routes are sorted and laid out. Both
 * messages are parented to the header and placed below it. Card clicks are reported through
 * RouteSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Workout.Common;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
    public class RoutesListView: UIListView, IListViewDataSource
    {
        // MARK: - Constants
        private const string ItemRecycleId = "RecycleId";
        private const int HorizontalSpace = 24;
        private const int VerticalSpace = 24;
        /// <summary>
        /// The header's fixed height. The error and no-data views sit 20 below the header's own
        /// height.
        /// </summary>
        private const int HeaderHeight = 504;
        private const int SideInset = 160;

        // MARK: - Variables
        private List<RouteInfoData> routes;
        private NoDataView noDataView;
        /// <summary>
        /// Recomputed at the start of each UpdateView and 0 before the first call. GetSectionCount
        /// reports no sections until then.
        /// </summary>
        private int columnCount;

        // MARK: - Controls
        public RoutesListViewController Controller { get; private set; }
        public RoutesFilterHeader FilterHeader { get; private set; }
        public ErrorView ErrorView { get; private set; }

        // MARK: - Callbacks
        public Action<RouteInfoData> RouteSelected { get; set; }
        public Action CloseButtonClicked { get; set; }
        public Action ErrorDisplayedChanged { get; set; }

        // MARK: - Properties
        public UnitSystem UnitSystem { get; set; }
        
        // MARK: - Methods
        protected override void Awake()
        {
            base.Awake();
            
            // Added in Awake because Initialize wires the header callbacks to Controller's
            // methods, so it must already exist.
            Controller = gameObject.AddComponent<RoutesListViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            ListViewFactory.SetStyle(this);

            UnitSystem = UnitSystem.Metric;

            DataSource = this;

            FilterHeader = UIRect.Create<RoutesFilterHeader>();
            FilterHeader.CloseButtonClicked = OnCloseButtonClick;
            FilterHeader.SearchEnterPressed = Controller.HeaderSearchEnterPressed;
            FilterHeader.SearchTextChanged = Controller.HeaderSearchTextChanged;
        }

        /// <summary>
        /// Placeholder lists, made of null entries, reach the last branch like real data. The sort
        /// moves nulls to the end and the empty state is hidden. Reloading always scrolls back to
        /// the top, because the row count and column count may both have changed.
        /// </summary>
        public void UpdateView(IReadOnlyList<RouteInfoData> routes)
        {
            columnCount = GetRouteColumnCount();

            if (routes == null)
            {
                this.routes = null;

                ShowError();
            }
            else
            {
                if (routes.Count == 0)
                {
                    this.routes = new List<RouteInfoData>();

                    ShowNoData();
                }
                else
                {
                    this.routes = new List<RouteInfoData>(routes);
                    
                    SortRoutes(this.routes);

                    HideEmptyState();
                }
            }

            ReloadData();
            ScrollToTop(false);
            LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Does nothing while an error view is already shown. Its retry button clears the error and
        /// asks the controller to repeat either the search or the default load.
        /// ErrorDisplayedChanged fires here and again when HideEmptyState destroys the view.
        /// </summary>
        private void ShowError()
        {
            if (ErrorView != null)
            {
                return;
            }

            HideEmptyState();
            
            // Parented to the header so it scrolls with it. LayoutChildren places it below the
            // header.
            ErrorView = UIRect.Create<ErrorView>(FilterHeader.transform);
            ErrorView.SetButtonAction(() =>
            {
                HideEmptyState();
                
                Controller.Retry();
            });
            ErrorView.TrimSize();
            NeedsLayoutChildren = true;
            
            ErrorDisplayedChanged?.Invoke();
        }

        private void ShowNoData()
        {
            if (noDataView != null)
            {
                return;
            }

            HideEmptyState();

            noDataView = UIRect.Create<NoDataView>(FilterHeader.transform);
            noDataView.SetLabel(I18n.Workout.Get("noRoutesToDisplay"));
            noDataView.TrimSize();
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Removes whichever empty-state views exist, so a switch between error, no data and
        /// results never leaves a stale message.
        /// </summary>
        private void HideEmptyState()
        {
            if (ErrorView != null)
            {
                Destroy(ErrorView.gameObject);
                ErrorView = null;
                
                ErrorDisplayedChanged?.Invoke();
            }

            if (noDataView != null)
            {
                Destroy(noDataView.gameObject);
                noDataView = null;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Each column needs a card width plus one gap, and n columns have only n - 1 gaps, so one
        /// gap is added back before dividing. Example: a width of 1920 gives (1920 - 320 + 24) /
        /// 406 = 4 columns. A width of 1280 gives 984 / 406 ≈ 2.42, which rounds to 2. At least one
        /// column is always returned.
        /// </summary>
        public int GetRouteColumnCount()
        {
            float cellWidth = RouteView.DefaultViewWidth + HorizontalSpace;

            int columnsCount = Mathf.RoundToInt((Width - SideInset * 2 + HorizontalSpace) / cellWidth);

            return Mathf.Max(1, columnsCount);
        }

        /// <summary>
        /// Stretches cards to fill the inner width between the gaps. With a width of 1920 and 4
        /// columns, (1600 - 3 * 24) / 4 = 382, the default card width.
        /// </summary>
        private float GetRouteViewWidth(int columnCount)
        {
            return (Width - SideInset * 2 - (columnCount - 1) * HorizontalSpace) / columnCount;
        }

        public int GetSectionCount(UIListView listView)
        {
            if (columnCount == 0)
            {
                return 0;
            }
            
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (routes == null)
            {
                return 0;
            }
            
            // Rows round up. For example, 7 routes in 3 columns give 3 rows, and the last row's
            // two spare slots are hidden in GetItem.
            return (int)Math.Ceiling((float)routes.Count / columnCount);
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            var cell = GetRecycledItem(ItemRecycleId) as RouteViewsListViewItem;
            if (cell == null)
            {
                cell = UIRect.Create<RouteViewsListViewItem>();
                cell.RecycleId = ItemRecycleId;
                cell.AutoDestroy = true;
                cell.Space = HorizontalSpace;
            }

            // A recycled row may come from an earlier layout with a different column count, so
            // cards are added or destroyed until it matches.
            while (cell.Count < columnCount)
            {
                var routeView = UIRect.Create<RouteView>(transform, "RouteView");
                cell.Add(routeView);
                cell.NeedsLayoutChildren = true;
            }

            while (cell.Count > columnCount)
            {
                var routeView = cell.GetLast();
                Destroy(routeView.gameObject);
                cell.Remove(routeView);
                cell.NeedsLayoutChildren = true;
            }

            var elementWidth = GetRouteViewWidth(columnCount);
            
            for (int i = 0; i < columnCount; i++)
            {
                // Routes fill the grid row by row. With 4 columns, row 1 slot 2 shows routes[6].
                var index = row * columnCount + i;
                var routeView = cell.Get(i);
                routeView.Width = elementWidth;

                if (routes == null)
                {
                    continue;
                }
            
                if (index < routes.Count)
                {
                    routeView.Hidden = false;
                    SetRouteViewData(routeView, routes[index], index);
                }
                else
                {
                    routeView.Hidden = true;
                }
            }
            
            return cell;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        /// <summary>
        /// Row height is fixed at 313 + 24 = 337. Only card widths follow the computed column
        /// width.
        /// </summary>
        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return RouteView.DefaultViewHeight + VerticalSpace;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // The header is created once in Initialize and returned for every reload, so the list
            // must not destroy it.
            autoDestroy = false;
            return FilterHeader;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return HeaderHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (ErrorView != null)
            {
                ErrorView.CenterX = FilterHeader.Width / 2;
                ErrorView.Top = FilterHeader.Height + 20;
            }

            if (noDataView != null)
            {
                noDataView.CenterX = FilterHeader.Width / 2;
                noDataView.Top = FilterHeader.Height + 20;
            }
        }

        private void SetRouteViewData(RouteView routeView, RouteInfoData route, int index)
        {
            // Cards are reused across rows, so old listeners are dropped. Otherwise a click would
            // also select routes the card showed earlier. Placeholder cards get no listener.
            routeView.OnClick.RemoveAllListeners();
            
            if (route != null)
            {
                routeView.OnClick.AddListener(() => { RouteSelected?.Invoke(route); });
            }

            routeView.Set(route, UnitSystem, index);
        }

        private void OnCloseButtonClick()
        {
            CloseButtonClicked?.Invoke();
        }

        /// <summary>
        /// Nulls go last. Otherwise the order is highest rating first, then more ratings first,
        /// then name ascending. For example, ratings 4.8 and 4.5 sort the 4.8 route first. Two 4.5
        /// routes with 120 and 40 ratings sort the 120 one first.
        /// </summary>
        private static void SortRoutes(List<RouteInfoData> routes)
        {
            if (routes == null)
            {
                return;
            }
            
            routes.Sort((r1, r2) =>
            {
                if (r1 == null && r2 == null)
                {
                    return 0;
                }

                if (r1 == null)
                {
                    return 1;
                }

                if (r2 == null)
                {
                    return -1;
                }

                var result = r2.Rating.CompareTo(r1.Rating);
                
                if (result == 0)
                {
                    result = r2.RatingCount.CompareTo(r1.RatingCount);
                }
                
                if (result == 0)
                {
                    result = r1.Name.CompareTo(r2.Name);
                }
                
                return result;
            });
        }
    }
}
