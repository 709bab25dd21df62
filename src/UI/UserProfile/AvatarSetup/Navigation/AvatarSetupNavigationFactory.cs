/*
 * Builds the directional focus graph for the avatar part screen, choosing one layout from the
 * current state. The back and help buttons are added first in every state. After that, an open
 * dialog takes priority, then the loading indicator, then the error view, then the full-screen
 * avatar view; otherwise the normal layout links the back button, colour slider, full-screen
 * button and part list. Each branch also sets the node that gets focus by default. The tuple of
 * nodes is filled only in the normal layout.
 */
using PeldaRia.UI.ListView;
using Sydenor.UI.Workout.Dialogs;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using Sydenor.UI.UserProfile.AvatarSetup.Part;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Navigation
{
    public static class AvatarSetupNavigationFactory
    {
        public static (Node backButton, Node colorSlider, Node fullScreenButton, Node partList, Node lastListItem) SetupNavigation(
            UINavigation navigation,
            Selectable closeButton,
            UIColorSlider colorSlider,
            Selectable avatarFullScreenButton,
            Selectable closeAvatarFullScreenButton,
            Selectable helpButton,
            Selectable buyButton,
            BaseDialog dialog,
            UIListView partList,
            bool isFullScreenAvatarView,
            FullScreenLoadingIndicatorView loadingIndicatorView,
            Sydenor.UI.Workout.Common.ErrorView errorView)
        {
            // Both nodes are added before the branch, even in states where nothing below links to
            // them.
            var nodeBackButton = navigation.Add(closeButton, isVisible: true);
            var nodeHelpButton = navigation.Add(helpButton, isVisible: true);

            if (dialog != null)
            {
                // Drops the current focus so the dialog's default button can take it.
                navigation.Deselect();
                var buttonNodes = dialog.Buttons.Select(button => navigation.Add(button.ButtonComponent, isVisible: true)).ToList();
                // The buttons are chained left to right without wrapping: with three buttons,
                // 0↔1↔2, and the ends have no further neighbour.
                for (var i = 0; i < buttonNodes.Count; i++)
                {
                    if (i < buttonNodes.Count - 1)
                    {
                        buttonNodes[i].Right(buttonNodes[i + 1]);
                    }

                    if (i > 0)
                    {
                        buttonNodes[i].Left(buttonNodes[i - 1]);
                    }
                }
                // The dialog must have at least one button, since First throws on an empty
                // sequence.
                navigation.Default = buttonNodes.First();
            }
            else if (loadingIndicatorView != null)
            {
                navigation.Deselect();

                var cancelButton = loadingIndicatorView.GetCancelButton();
                if (cancelButton != null)
                {
                    navigation.Default = navigation.Add(cancelButton.ButtonComponent, isVisible: true);
                }
            }
            else if (errorView != null)
            {
                navigation.Deselect();

                var button = errorView.GetButton();
                if (button != null)
                {
                    var buttonNode = navigation.Add(button.ButtonComponent, isVisible: true); 
                    // The back button is the only other node linked here, reachable from the error
                    // button by moving up or left.
                    buttonNode.Up(nodeBackButton).Left(nodeBackButton);
                    navigation.Default = buttonNode;
                }
            }
            else if (isFullScreenAvatarView)
            {
                var closeAvatarFullScreenButtonNode = navigation.Add(closeAvatarFullScreenButton, isVisible: true);
                var nodeBuyButton = navigation.Add(buyButton, isVisible: true);

                // These links form a vertical cycle: close → help → buy → close. The ?. calls skip
                // links for absent nodes.
                closeAvatarFullScreenButtonNode.Down(nodeHelpButton);
                nodeHelpButton?.Up(closeAvatarFullScreenButtonNode).Down(nodeBuyButton);
                nodeBuyButton?.Up(nodeHelpButton).Down(closeAvatarFullScreenButtonNode);

                navigation.Default = closeAvatarFullScreenButtonNode;
            }
            else
            {
                Node nodeColorSlider = null;
                if (colorSlider != null && colorSlider.IsActive())
                {
                    // The slider must be created as UIColorSliderAppleTv, or this cast throws; an
                    // inactive slider gets no node.
                    nodeColorSlider = ((UIColorSliderAppleTv)colorSlider).SetupNavigation(navigation);
                }

                var nodeAvatarFullScreenButton = navigation.Add(avatarFullScreenButton, isVisible: true);
                // The helper returns the row nodes, the list's entry node and the last row node.
                var (listNodes, nodePartList, lastListNode) = NavigationNodesFactory.GetListNodes(navigation, partList);

                {
                    // With no slider node, moving down from back goes straight to the part list.
                    nodeBackButton.Right(nodeAvatarFullScreenButton).Down(nodeColorSlider ?? nodePartList);
                    nodeAvatarFullScreenButton.Left(nodeColorSlider ?? nodeBackButton).Right(nodePartList).Down(nodeHelpButton ?? nodePartList).Up(nodeBackButton);
                    nodeHelpButton?.Up(nodeAvatarFullScreenButton).Right(nodePartList).Left(nodeBackButton);
                    nodeColorSlider?.Up(nodeBackButton).Right(nodeAvatarFullScreenButton);
                    nodePartList?.Up(nodeBackButton).Left(nodeAvatarFullScreenButton);

                    // Passes the row nodes and the full-screen button node to the list helper to
                    // link the rows.
                    NavigationNodesFactory.CreateListNavigation(listNodes, nodeAvatarFullScreenButton);

                    navigation.Default = nodeBackButton;
                    return (nodeBackButton, nodeColorSlider, nodeAvatarFullScreenButton, nodePartList, lastListNode);
                }
            }

            // Reached by every state except the normal layout, so callers get all nulls there.
            return (null, null, null, null, null);
        }
    }
}
