/*
 * Desktop variant of the route screen that adds directional navigation with UINavigation. The
 * navigation covers the title buttons, the search field, the sort buttons, the categories and the
 * visible route tiles. UpdateNavigation rebuilds the whole graph from scratch. It runs on Start,
 * at the end of Initialize, after each search toggle, and whenever the category data or the
 * visible items of either list change. Each rebuild clears all nodes, adds one node per visible
 * button, links neighbours in four directions and makes the back button the default focus.
 */
namespace Sydenor.UI.ChangeRoute
{
    using System.Collections.Generic;
    using Sydenor.UI.ChangeRoute.Routes;
    using Sydenor.UI.Common.Navigation;
    using UnityEngine;
    using UnityEngine.Events;
    using PeldaRia.UI;
    using System.Linq;

    public class ChangeRouteScreenDesktop : ChangeRouteScreenBase
    {
        UINavigation navigation;

        protected override RoutesListViewBase GetRouteListView()
        {
            return UIRect.Create<RoutesListViewDesktop>(transform, "RouteListView");
        }

        protected override void Start() 
        {
            base.Start();

            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            categoriesView.ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            categoriesView.DataChanged = UpdateNavigation;
            RouteListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            navigation = this.AddComponent<UINavigation>();
            navigation.AnimateTransition = false;

            UpdateNavigation();
        }

        protected override void ToggleSearch(string inputString = null)
        {
            base.ToggleSearch(inputString);

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // No rebuild happens while the navigation component is disabled.
            if (!navigation.enabled) return;

            // Clearing first keeps nodes of buttons that were hidden since the last rebuild out of
            // the graph.
            navigation.Clear();

            #region Titlebar Nodes

            var (backNode, searchNode, cancelNode) = GetTitleNodes();

            #endregion

            #region FilterView Nodes

            var (durationSortNode, alphabeticalSortNode, distanceSortNode, ratingSortNode, ridersSortNode, gradientSortNode, ascendingButtonNode, descendingButtonNode) = GetFilterNodes();

            #endregion

            #region SearchField Nodes

            var searchField = GetSearchField();

            #endregion

            #region Categories Nodes

            var (categoriesItemsNodes, firstCategoryButtonNode, lastCategoryButtonNode) = NavigationNodesFactory.GetListNodes(navigation, categoriesView.ListView);

            #endregion

            #region RouteList Nodes

            // Route tiles are collected row by row in visible order, skipping hidden tiles, so a
            // tile's index gives its grid position in the loop below.
            List<Node> routeListItemsNodes = new List<Node>();

            foreach (RouteViewsListViewItem item in RouteListView.VisibleItems)
            {
                for (int i = 0; i < item.Count; i++)
                {
                    RouteViewBase data = item.Get(i);
                    if (data.Hidden) continue;

                    routeListItemsNodes.Add(navigation.Add(data.ButtonComponent));
                }
            }

            var firstRouteButtonNode = routeListItemsNodes.FirstOrDefault();
            var lastRouteButtonNode = routeListItemsNodes.LastOrDefault();

            #endregion

            #region Navigation connections

            // In search mode the title row is back plus cancel, with the search field below both.
            // Otherwise the row is back plus search, leading down to the first category.
            if (searchField)
            {
                cancelNode.Left(backNode).Down(searchField);
                backNode.Right(cancelNode).Down(searchField);
                searchField.Up(backNode).Down(alphabeticalSortNode);
            }
            else
            {
                searchNode.Left(backNode).Down(firstCategoryButtonNode);
                backNode.Right(searchNode).Down(firstCategoryButtonNode);
            }

            if (searchField)
                searchField.Up(backNode).Down(descendingButtonNode ?? alphabeticalSortNode);

            // Sort buttons lead up to the search field in search mode and to the first category
            // otherwise.
            var searchOrFirstCategoryButtonNode = searchView.Active ? searchField : firstCategoryButtonNode;

            // The sort row wraps around: left of alphabetical is descending, and right of
            // descending is alphabetical.
            alphabeticalSortNode.Left(descendingButtonNode).Right(distanceSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            distanceSortNode.Left(alphabeticalSortNode).Right(durationSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            // The rating node is null when that button is missing or inactive. The ?? fallbacks
            // then link duration directly to riders.
            durationSortNode.Left(distanceSortNode).Right(ratingSortNode ?? ridersSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            ratingSortNode?.Left(distanceSortNode).Right(ridersSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            ridersSortNode.Left(ratingSortNode ?? durationSortNode).Right(gradientSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            gradientSortNode.Left(ridersSortNode).Right(ascendingButtonNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            ascendingButtonNode.Left(gradientSortNode).Right(descendingButtonNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);
            descendingButtonNode.Left(ascendingButtonNode).Right(alphabeticalSortNode).Up(searchOrFirstCategoryButtonNode).Down(firstRouteButtonNode);

            // Links the category items as a horizontal row that leads down to the alphabetical
            // sort and up to the back button.
            NavigationNodesFactory.CreateHorizontalListNavigation(categoriesItemsNodes, alphabeticalSortNode, backNode, null, null);

            int columnsCount = RouteListView.GetColumnCount();
            int rowCount = RouteListView.VisibleItems.Length;
            for (int i = 0; i < routeListItemsNodes.Count; i++)
            {
                // Here columnIndex holds the tile's row and rowIndex its column. With 3 columns,
                // tile 4 is in row 1 and column 1: left is tile 3, right is tile 5 if it exists,
                // and up is tile 1.
                int columnIndex = i / columnsCount;
                int rowIndex = i % columnsCount;

                Node left = rowIndex > 0 ? routeListItemsNodes[i - 1] : null;
                Node right = rowIndex < columnsCount - 1 && i + 1 < routeListItemsNodes.Count ? routeListItemsNodes[i + 1] : null;

                // Tiles in the top row lead up to the duration sort, or to alphabetical if
                // duration is null.
                Node up = columnIndex > 0 ? routeListItemsNodes[i - columnsCount] : durationSortNode ?? alphabeticalSortNode;
                // Tiles in the last visible row get no down link. If the row below is shorter and
                // has no tile beneath, down goes to the last tile.
                Node down = columnIndex < rowCount - 1
                    ? (i + columnsCount < routeListItemsNodes.Count ? routeListItemsNodes[i + columnsCount] : lastRouteButtonNode)
                    : null;

                routeListItemsNodes[i].Left(left).Up(up).Right(right).Down(down);
            }

            #endregion

            // Focus starts on the back button after each rebuild.
            navigation.Default = backNode;
            navigation.UpdateTopology();
        }

        private (Node durationSortNode, Node alphabeticalSortNode, Node distanceSortNode, Node ratingSortNode, Node ridersSortNode, Node gradientSortNode, Node ascendingButtonNode, Node descendingButtonNode) GetFilterNodes()
        {
            var alphabeticalSortNode = navigation.Add(filterView.AlphabeticalButton.ButtonComponent);
            var durationSortNode = navigation.Add(filterView.DurationButton.ButtonComponent);
            var distanceSortNode = navigation.Add(filterView.DistanceButton.ButtonComponent);
            // Rating gets a node only when the button exists and is active; otherwise it stays
            // null.
            var ratingSortNode = filterView.RatingButton != null && filterView.RatingButton.Active ? navigation.Add(filterView.RatingButton.ButtonComponent) : null;
            var ridersSortNode = navigation.Add(filterView.RidersButton.ButtonComponent);
            var gradientSortNode = navigation.Add(filterView.MaxGradeButton.ButtonComponent);
            var ascendingButtonNode = navigation.Add(filterView.SortAscendingButton.ButtonComponent);
            var descendingButtonNode = navigation.Add(filterView.SortDescendingButton.ButtonComponent);

            return (durationSortNode, alphabeticalSortNode, distanceSortNode, ratingSortNode, ridersSortNode, gradientSortNode, ascendingButtonNode, descendingButtonNode);
        }

        /// <summary>
        /// Returns null outside search mode, and UpdateNavigation uses that to choose between the
        /// two title-row layouts.
        /// </summary>
        private Node GetSearchField()
        {
            if (searchView.Active)
                return navigation.Add(searchView.InputField.InputFieldComponent);

            return null;
        }

        /// <summary>
        /// All three title buttons get nodes, although only one of search and cancel is shown at a
        /// time.
        /// </summary>
        private (Node backNode, Node searchNode, Node cancelNode) GetTitleNodes()
        {
            Node back = navigation.Add(titleView.BackButton.ButtonComponent);
            Node search = navigation.Add(titleView.SearchButton.ButtonComponent);
            Node cancel = navigation.Add(titleView.CancelButton.ButtonComponent);

            return (back, search, cancel);
        }
    }
}
