/*
 * Builds neighbour links between navigation Nodes for vertical lists, horizontal rows, wrapping
 * rating rows, stacks of dialogs and the buttons of a single dialog. Methods that take a
 * UINavigation register Selectables through navigation.Add and get Nodes back. The Create methods
 * then only assign Left, Right, Up and Down. Links that leave a group go to edge Nodes the caller
 * passes in, so one group's edges are handed to another to join them.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Training.Dialog.Results;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils;
using Unity.VisualScripting;

namespace Sydenor.UI.Common.Navigation
{
    public static class NavigationNodesFactory
    {
        /// <summary>
        /// Returns the visible items' Nodes in order, with the first and last as the edges for
        /// joining neighbours; an empty list gives two null edges.
        /// </summary>
        public static (List<Node> nodes, Node left, Node right) GetListNodes(
            this UINavigation navigation,
            IListView list)
        {
            var nodes = list.VisibleItems
                .Select(item => navigation.Add(item.SelectableComponent))
                .ToList();

            Node left = nodes.Count > 0 ? nodes[0] : null;
            Node right = nodes.Count > 0 ? nodes[^1] : null;

            return (nodes, left, right);
        }

        /// <summary>
        /// Makes a column: each Node goes down to the next and up to the previous, the last goes to
        /// down, the first goes to up, and all share left and right. With three Nodes,
        /// nodes[2].Down is down.
        /// </summary>
        public static void CreateListNavigation(List<Node> nodes, Node left = null, Node right = null, Node down = null, Node up = null)
        {
            if (nodes.IsNullOrEmpty())
            {
                return;
            }

            for (var i = 0; i < nodes.Count; ++i)
            {
                nodes[i]
                    .Left(left)
                    .Right(right)
                    .Down(i < nodes.Count - 1 ? nodes[i + 1] : down)
                    .Up(i > 0 ? nodes[i - 1] : up);
            }
        }

        public static void CreateHorizontalListNavigation(List<Node> nodes, Node down = null, Node up = null, Node left = null, Node right = null)
        {
            if (nodes.IsNullOrEmpty())
            {
                return;
            }

            // Null entries are skipped, so neighbouring items link across them.
            nodes = nodes.NotNull().ToList();
            // If every entry was null, the filtered list is empty and nothing is linked.
            for (int i = 0; i < nodes.Count; ++i)
            {
                nodes[i]
                    .Left(i > 0 ? nodes[i - 1] : left)  // if i == 0 then left navigation is going to be external
                    .Right(i < nodes.Count - 1 ? nodes[i + 1] : right) // if i == Count - 1 then right navigation is going to be external
                    .Down(down)
                    .Up(up);
            }
        }

        /// <summary>
        /// Links each dialog's buttons to the nearest dialog above and below that is not a
        /// ResultsDialog, preferring the button on the same side and falling back to the other. The
        /// dialog whose main button is lastDialogMainButton or firstDialogMainButton uses the
        /// external down or up instead. Within a dialog, Left and Right both go to the other
        /// button.
        /// </summary>
        public static void CreateDialogsNavigation(
            UINavigation navigation,
            Sydenor.UI.Dialog.DialogsView view,
            Node firstDialogMainButton,
            Node lastDialogMainButton,
            Node down,
            Node up)
        {
            for (int index = 0; index < view.GetDialogsCount(); index++)
            {
                var currentDialog = view.GetDialog(index);
                (Node mainButton, Node rightButton) = GetDialogButtonNodes(navigation, currentDialog);

                // Node's implicit bool is a null test, so dialogs with neither button are skipped.
                if (currentDialog is ResultsDialog || (!mainButton && !rightButton))
                {
                    continue;
                }

                Sydenor.UI.Dialog.BaseDialog dialogAfter = null;
                // If no later dialog qualifies, dialogAfter ends as null or a ResultsDialog, and
                // the lookup below returns two null Nodes.
                for (int i = index + 1; i < view.GetDialogsCount(); i++)
                {
                    dialogAfter = view.GetDialog(i);
                    if (dialogAfter != null && dialogAfter is not ResultsDialog)
                    {
                        break;
                    }
                }

                (Node mainButtonAfter, Node rightButtonAfter) = GetDialogButtonNodes(navigation, dialogAfter);

                Sydenor.UI.Dialog.BaseDialog dialogBefore = null;
                for (int i = index - 1; i >= 0; i--)
                {
                    dialogBefore = view.GetDialog(i);
                    if (dialogBefore != null && dialogBefore is not ResultsDialog)
                    {
                        break;
                    }
                }

                (Node mainButtonBefore, Node rightButtonBefore) = GetDialogButtonNodes(navigation, dialogBefore);

                if (mainButton != null)
                {
                    mainButton
                        .Left(rightButton)
                        .Right(rightButton)
                        .Down(lastDialogMainButton != mainButton ? (mainButtonAfter ?? rightButtonAfter) : down)
                        .Up(firstDialogMainButton != mainButton ? (mainButtonBefore ?? rightButtonBefore) : up);
                }

                if (rightButton != null)
                {
                    // The first and last checks compare mainButton here too, so when mainButton is
                    // null the external links apply only if the matching parameter is also null.
                    rightButton
                        .Left(mainButton)
                        .Right(mainButton)
                        .Down(lastDialogMainButton != mainButton ? (rightButtonAfter ?? mainButtonAfter) : down)
                        .Up(firstDialogMainButton != mainButton ? (rightButtonBefore ?? mainButtonBefore) : up);
                }
            }
        }

        /// <summary>
        /// A null dialog, a ResultsDialog or a missing button gives null in that slot; only a
        /// TwoButtonDialog can supply a right button.
        /// </summary>
        private static (Node mainButton, Node rightButton) GetDialogButtonNodes(UINavigation uiNavigation, Sydenor.UI.Dialog.BaseDialog dialog)
        {
            if (dialog == null || dialog is ResultsDialog)
            {
                return (null, null);
            }

            var mainButtonNode = dialog.MainButton != null ? uiNavigation.Add(dialog.MainButton.ButtonComponent) : null;
            var rightButtonNode = dialog is Sydenor.UI.Dialog.TwoButtonDialog twoButtonDialog && twoButtonDialog.RightButton != null ? uiNavigation.Add(twoButtonDialog.RightButton.ButtonComponent) : null;

            return (mainButtonNode, rightButtonNode);
        }

        /// <summary>
        /// The list holds Nodes for the first MaxRating buttons; the second value is a separate
        /// Node made from the last entry of Buttons.
        /// </summary>
        public static (List<Node>, Node) GetRatingViewNodes(UINavigation navigation, InteractiveRatingView interactiveRatingView)
        {
            var leftNode = navigation.Add(interactiveRatingView.Buttons.Last());
            var nodes = new List<Node>();

            for (int i = 0; i < RatingView.MaxRating; ++i)
            {
                nodes.Add(navigation.Add(interactiveRatingView.Buttons[i]));
            }

            return (nodes, leftNode);
        }

        public static void CreateRatingViewNavigation(List<Node> nodes, Node left, Node right, Node down, Node up)
        {
            if (nodes.IsNullOrEmpty())
            {
                return;
            }

            for (var i = 0; i < nodes.Count; ++i)
            {
                // ?? binds tighter than ?:, so the ends wrap when left or right is null: with five
                // Nodes, nodes[0].Left is nodes[4] and nodes[4].Right is nodes[0].
                nodes[i]
                    .Left(i > 0 ? nodes[i - 1] : left ?? nodes[^1])
                    .Right(i < nodes.Count - 1 ? nodes[i + 1] : right ?? nodes[0])
                    .Down(down)
                    .Up(up);
            }
        }

        /// <summary>
        /// Links every button left to right without wrapping, leaves Up and Down unset and returns
        /// the first Node; a dialog with no buttons throws ArgumentException.
        /// </summary>
        public static Node CreateDialogNavigation(UINavigation navigation, Sydenor.UI.Workout.Dialogs.BaseDialog dialog)
        {
            if (dialog.Buttons.IsNullOrEmpty())
            {
                throw new System.ArgumentException("Cannot create navigation for dialog with no buttons");
            }

            var nodes = dialog.Buttons
                .Select(b => navigation.Add(b.ButtonComponent))
                .ToList();

            for (var i = 0; i < nodes.Count; ++i)
            {
                nodes[i]
                    .Left(i > 0 ? nodes[i - 1] : null)
                    .Right(i < nodes.Count - 1 ? nodes[i + 1] : null);
            }

            return nodes.First();
        }
    }
}
