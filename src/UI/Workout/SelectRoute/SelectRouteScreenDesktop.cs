/*
 * Desktop variant of the route picker that builds a navigation graph over the top bar, the filter
 * header and the visible route cards. On Android and iOS, Initialize returns before creating a
 * UINavigation, so ResetNavigation and UpdateNavigation return at once. Otherwise UpdateNavigation
 * clears and rebuilds the whole graph. It runs on Start, whenever the visible items change, when
 * an error view appears or goes away, and when the dialog count changes. It also runs after each
 * search or load, through ResetNavigation.
 */
using System.Collections.Generic;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.SelectRoute.Routes;
using UnityEngine.Events;
using System.Linq;

namespace Sydenor.UI.Workout.SelectRoute {
    public class SelectRouteScreenDesktop : SelectRouteScreenBase {

        private UINavigation navigation;

        protected override void Initialize() {
            base.Initialize();

            if (controller.BuildConfig.IsAndroid || controller.BuildConfig.IsIOs) {
                return;
            }

            routeListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            routeListView.ErrorDisplayedChanged = this.UpdateNavigation;
            navigation = this.AddComponent<UINavigation>();
            NumberOfDialogsChanged = this.UpdateNavigation;
        }

        public override UIScrollView GetMainScrollView() {
            return routeListView;
        }

        protected override void Start() {
            base.Start();

            UpdateNavigation();
        }

        #region UpdateNavigation()

        public override void ResetNavigation() {
            if (this.navigation == null) {
                return;
            }

            // The selection is dropped before the graph below is rebuilt.
            this.navigation.Deselect();

            UpdateNavigation();
        }

        private void UpdateNavigation() {
            if (this.navigation == null) {
                return;
            }

            this.navigation.Clear();

            var topBarNodes = this.topBar.UpdateNavigation(this.navigation);
            // When the top bar's fourth tuple item is true, only the top bar's nodes are
            // registered and the list adds none.
            if (topBarNodes.Item4) {
                return;
            }

            var closeRouteListNode = this.navigation.Add(this.routeListView.FilterHeader.CloseButton.ButtonComponent);
            var searchNode = this.navigation.Add(this.routeListView.FilterHeader.SearchInput.InputFieldComponent);

            // The first top-bar node and the list's close button are linked vertically only when
            // the top bar supplies that node.
            if(topBarNodes.Item1 != null) {
                topBarNodes.Item1.Down(closeRouteListNode);
                closeRouteListNode.Up(topBarNodes.Item1);
            }

            Node firstRouteNode;
            if (this.routeListView.ErrorView == null) {
                var routeNodes = new List<Node>();
                // Only cards that are shown and are not placeholders get nodes. They are collected
                // row by row in the order the list reports its visible items.
                foreach (RouteViewsListViewItem item in this.routeListView.VisibleItems) {
                    for (var index = 0; index < item.Count; ++index) {
                        var routeView = item.Get(index);
                        if (!routeView.Hidden && !routeView.IsPlaceholder) {
                            routeNodes.Add(this.navigation.Add(routeView.ButtonComponent));
                        }
                    }
                }

                firstRouteNode = routeNodes.FirstOrDefault();
                var lastRouteNode = routeNodes.LastOrDefault();
                var columnCount = this.routeListView.GetRouteColumnCount();
                var rowCount = this.routeListView.VisibleItems.Length;

                // Wires the nodes as a grid of columnCount columns. Example with 3 columns, 7
                // nodes and 3 visible rows: node 4 is row 1, column 1, so left is node 3, right is
                // node 5 and up is node 1. Node 7 does not exist, so down falls back to the last
                // node, 6. First-row nodes go up to the search field, and the last visible row has
                // no down link.
                for (var index = 0; index < routeNodes.Count; ++index) {
                    var row = index / columnCount;
                    var column = index % columnCount;
                    var left = column > 0 ? routeNodes[index - 1] : null;
                    var right = column < columnCount - 1 && index + 1 < routeNodes.Count ? routeNodes[index + 1] : null;
                    var up = row > 0 ? routeNodes[index - columnCount] : searchNode;
                    var down = row < rowCount - 1 ? (index + columnCount < routeNodes.Count ? routeNodes[index + columnCount] : lastRouteNode) : null;
                    routeNodes[index].Left(left).Right(right).Up(up).Down(down);
                }
            } else {
                // With an error view shown, its button replaces the cards as the single node under
                // the search field.
                firstRouteNode = this.navigation.Add(this.routeListView.ErrorView.GetButton().ButtonComponent);
                firstRouteNode.Up(searchNode);
            }

            // Search sits below the close button and above the first card or the error button. The
            // close button also leads right to search.
            searchNode.Up(closeRouteListNode).Down(firstRouteNode);
            closeRouteListNode.Right(searchNode).Down(searchNode);

            navigation.Default = searchNode;
            navigation.UpdateTopology();
        }
        #endregion UpdateNavigation()
    }
}
