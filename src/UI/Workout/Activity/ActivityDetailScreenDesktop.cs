/*
 * Desktop variant of the activity detail screen that keeps a focus-navigation graph in step with
 * what is visible. Initialize adds the navigation component and hooks the dialog-count callback.
 * Start and each dialog show or hide override then rebuild the graph through UpdateNavigation. An
 * open discard dialog takes the graph first, then an open FTP dialog; otherwise the top bar, save,
 * discard and effort chart nodes are linked.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
    public class ActivityDetailScreenDesktop : ActivityDetailScreenBase
    {
        private UINavigation navigation;

        public override UIScrollView GetMainScrollView()
        {
            return contentScrollView;
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = gameObject.AddComponent<UINavigation>();
            // Any change in the number of open dialogs rebuilds the navigation graph.
            NumberOfDialogsChanged = UpdateNavigation;
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        public override void ShowDiscardWorkoutDialog()
        {
            base.ShowDiscardWorkoutDialog();

            UpdateNavigation();
        }

        protected override void HideDiscardWorkoutDialog()
        {
            base.HideDiscardWorkoutDialog();

            UpdateNavigation();
        }

        public override void ShowUpdateFtpDialog(int newValue)
        {
            base.ShowUpdateFtpDialog(newValue);

            UpdateNavigation();
        }

        /// <summary>
        /// Rebuilds from scratch each time: Clear drops the old nodes, then exactly one of three
        /// graphs is built.
        /// </summary>
        private void UpdateNavigation()
        {
            navigation.Clear();

            if (discardWorkoutDialog != null)
            {
                // Clears the current selection before the dialog's navigation becomes the default
                // entry point.
                navigation.Deselect();

                navigation.Default =
                    NavigationNodesFactory.CreateDialogNavigation(navigation, discardWorkoutDialog);
            }
            else if (updateFtpDialog != null)
            {
                navigation.Deselect();

                navigation.Default =
                    NavigationNodesFactory.CreateDialogNavigation(navigation, updateFtpDialog);
            }
            else
            {
                var topBarLeftNodes = topBar.UpdateNavigation(navigation);

                // Topbar is hidden, so we don't need to create the rest of the screen's navigation.
                if (topBarLeftNodes.Item4)
                {
                    return;
                }

                // Save is left out when its button is hidden, which leaves discard as the only
                // action node; the links below fall back to discard through ?. and ??.
                Node saveWorkoutNode = saveButton.Hidden ? null : navigation.Add(saveButton.ButtonComponent);
                Node discardWorkoutNode = navigation.Add(discardButton.ButtonComponent);
                Node effortChartTopNode = navigation.Add(workoutEffortChart.SelectableComponent);

                if (topBarLeftNodes.Item3) // There is a 'Back' button, so we need to link 'Back' with the other nodes
                {
                    topBarLeftNodes.Item3.Down(saveWorkoutNode);

                    saveWorkoutNode?.Up(topBarLeftNodes.Item3);
                    discardWorkoutNode.Up(topBarLeftNodes.Item3);
                }

                // Save sits to the right of discard: save's Left leads to discard and discard's
                // Right to save. Both lead Down to the chart, whose Up returns to save or, when
                // save is hidden, to discard.
                saveWorkoutNode?.Left(discardWorkoutNode)
                    .Down(effortChartTopNode);

                discardWorkoutNode.Right(saveWorkoutNode)
                    .Down(effortChartTopNode);

                effortChartTopNode.Up(saveWorkoutNode ?? discardWorkoutNode);

                // Initial focus lands on save when it is shown, otherwise on discard.
                navigation.Default = saveWorkoutNode ?? discardWorkoutNode;
            }

            // Applies the nodes and links built above; the hidden-top-bar branch returns before
            // reaching this line.
            navigation.UpdateTopology();
        }
    }
}
