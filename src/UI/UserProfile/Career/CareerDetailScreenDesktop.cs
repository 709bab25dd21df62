/*
 * Desktop variant that adds a UINavigation focus graph. The graph is rebuilt from scratch on
 * Start, whenever the number of open dialogs changes, and whenever the timeline's items change.
 * Top-bar nodes are registered first. If the top bar reports down, the rest is skipped. Otherwise
 * the back button, more-info button and timeline buttons are added and linked, and the first
 * timeline button becomes the default.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.Career.Timeline;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenDesktop : CareerDetailScreenBase
    {
        private UINavigation navigation;

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();

            // Rebuilds navigation whenever the number of open dialogs changes.
            NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void OnTimelineViewItemsChanged()
        {
            base.OnTimelineViewItemsChanged();
            UpdateNavigation();
        }

        private List<Node> GetTimelineNavigationNodes(CareerTimelineView timelineView)
        {
            var result = new List<Node>();

            result.AddRange(timelineView.GetNavigationButtons().Select(b => navigation.Add(b)));

            return result;
        }

        /// <summary>
        /// Virtual so subclasses can supply another node, including null, which the
        /// null-conditional calls in UpdateNavigation allow for.
        /// </summary>
        protected virtual Node GetMoreInfoNode()
        {
            return navigation.Add(MoreInfoButton.ButtonComponent);
        }

        private void UpdateNavigation()
        {
            // Cleared first because each call adds every node again.
            navigation.Clear();

            (Node forYouTabNode, Node, Node, bool down) topBarNodes = topBar.UpdateNavigation(navigation);
            // When the top bar reports down, only its own nodes stay registered and the screen's
            // buttons get no navigation nodes.
            if (topBarNodes.down)
            {
                return;
            }

            var backButtonNode = navigation.Add(BackButton.ButtonComponent);
            var moreInfoNode = GetMoreInfoNode();

            var timelineNodes = GetTimelineNavigationNodes(CareerTimelineView);
            NavigationNodesFactory.CreateListNavigation(timelineNodes, null, null, null, backButtonNode);

            // The tab's down link goes to more-info if present, otherwise back, and both point up
            // to the tab.
            if (topBarNodes.forYouTabNode)
            {
                topBarNodes.forYouTabNode.Down(moreInfoNode ?? backButtonNode);
                backButtonNode.Up(topBarNodes.forYouTabNode);
                moreInfoNode?.Up(topBarNodes.forYouTabNode);
            }

            // Null when the timeline has no buttons; the down links below then receive null and
            // default focus falls back to the back button.
            var firstTimelineNode = timelineNodes.FirstOrDefault();

            backButtonNode.Down(firstTimelineNode).Right(moreInfoNode);
            moreInfoNode?.Left(backButtonNode).Down(firstTimelineNode);

            navigation.Default = firstTimelineNode ?? backButtonNode;

            navigation.UpdateTopology();
        }
    }
}
