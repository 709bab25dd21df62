/*
 * Adds keyboard and controller focus navigation to the search screen on builds that are neither
 * Android nor iOS. UpdateNavigation runs on Start and whenever the visible list items, the error
 * view or the dialog count change. It clears the UINavigation graph and rebuilds it from the top
 * bar, the search input, the close button, and either the grid of visible workout cards or the
 * error view's button. ResetNavigation, called after each search, drops the current selection and
 * then rebuilds.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
    public class SearchWorkoutScreenDesktop : SearchWorkoutScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // On Android and iOS the navigation field stays null, which turns ResetNavigation and
            // UpdateNavigation into early returns.
            if (controller.BuildConfig.IsAndroid || controller.BuildConfig.IsIOs)
            {
                return;
            }

            workoutListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            workoutListView.ErrorDisplayedChanged = UpdateNavigation;

            navigation = this.AddComponent<UINavigation>();
            NumberOfDialogsChanged = UpdateNavigation;
        }

        public override UIScrollView GetMainScrollView()
        {
            return workoutListView;
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void ResetNavigation()
        {
            if (navigation == null)
            {
                return;
            }

            navigation.Deselect();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            if (navigation == null)
            {
                return;
            }

            navigation.Clear();

            // When the top bar reports the navigation as handled, the rest of the graph is not
            // built.
            var (_, _, backButtonNode, handled) = topBar.UpdateNavigation(navigation);
            if (handled)
            {
                return;
            }

            var searchInputNode = navigation.Add(workoutListView.HeaderView.SearchInput.InputFieldComponent);
            var closeButtonNode = navigation.Add(workoutListView.HeaderView.CloseButton.ButtonComponent);

            if (backButtonNode)
            {
                backButtonNode.Down(closeButtonNode);
                closeButtonNode.Up(backButtonNode);
            }

            Node topNode;

            if (workoutListView.ErrorView == null)
            {
                var nodes = new List<Node>();
                foreach (WorkoutListViewItem item in workoutListView.VisibleItems)
                {
                    for (int i = 0; i < item.Count; i++)
                    {
                        var card = item.Get(i);
                        // Hidden cards and placeholders get no node, so nodes holds only real
                        // cards in display order, which the row and column math below relies on.
                        if (card.Hidden || card.IsPlaceholder)
                        {
                            continue;
                        }
                        var node = navigation.Add(card.GetComponent<Selectable>());
                        nodes.Add(node);
                    }
                }

                topNode = nodes.FirstOrDefault();
                var bottomNode = nodes.LastOrDefault();

                // Cards are treated as a row-major grid. With 3 columns, index 4 is row 1, column
                // 1: left is 3, right is 5 if it exists, up is 1, and down is 7, or the last node
                // if 7 does not exist.
                var columnCount = workoutListView.GetColumnCount();
                var rowCount = workoutListView.VisibleItems.Length;
                for (int i = 0; i < nodes.Count; i++)
                {
                    var row = i / columnCount;
                    var column = i % columnCount;

                    var leftNode = column > 0 ? nodes[i - 1] : null;
                    var rightNode = column < columnCount - 1 && i + 1 < nodes.Count ? nodes[i + 1] : null;
                    // Cards in the first row lead up to the search input.
                    var upNode = row > 0 ? nodes[i - columnCount] : searchInputNode;
                    // Down is null only on the last visible row. A shorter row below falls back to
                    // bottomNode, so focus can still move down into it.
                    var downNode = row < rowCount - 1
                        ? i + columnCount < nodes.Count ? nodes[i + columnCount] : bottomNode
                        : null;

                    nodes[i].Left(leftNode).Right(rightNode).Up(upNode).Down(downNode);
                }
            }
            else
            {
                topNode = navigation.Add(workoutListView.ErrorView.GetButton().ButtonComponent);
                topNode.Up(searchInputNode);
            }

            // The search input sits between the close button above and the first card or error
            // button below. topNode is null when no card is visible.
            searchInputNode.Up(closeButtonNode).Down(topNode);
            closeButtonNode.Right(searchInputNode).Down(searchInputNode);

            // Focus starts on the search input after every rebuild.
            navigation.Default = searchInputNode;

            navigation.UpdateTopology();
        }
    }
}
