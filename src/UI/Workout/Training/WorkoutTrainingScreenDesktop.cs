/*
 * Adds focus navigation to the desktop training screen. The navigation is rebuilt on Start,
 * whenever a dialog is shown or hidden, and when the skip and pause state changes.
 * UpdateNavigation clears the graph and handles the first case that applies, in this order: start
 * dialog, paused dialog, complete dialog, or else the menu button above a vertical column of
 * workout controls. This class also creates the desktop instructions view and allows only one per
 * screen.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Workout.Training.Controls;
using Sydenor.UI.Workout.Training.Dialogs;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutTrainingScreenDesktop : WorkoutTrainingScreenBase
    {
        private UINavigation navigation;
        /// <summary>
        /// Holds the last state applied by SetSkipAndPauseEnabled and starts as false. It lets
        /// repeated calls with the same state skip the rebuild.
        /// </summary>
        private bool skipAndPause;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void ShowStartTrainingDialog()
        {
            base.ShowStartTrainingDialog();

            UpdateNavigation();
        }

        public override void HideStartTrainingDialog()
        {
            base.HideStartTrainingDialog();

            UpdateNavigation();
        }

        public override void ShowTrainingPausedDialog()
        {
            base.ShowTrainingPausedDialog();

            UpdateNavigation();
        }

        public override void HideTrainingPausedDialog()
        {
            base.HideTrainingPausedDialog();

            UpdateNavigation();
        }

        public override void ShowTrainingCompleteDialog()
        {
            base.ShowTrainingCompleteDialog();

            UpdateNavigation();
        }

        public override void SetSkipAndPauseEnabled(bool enabled)
        {
            base.SetSkipAndPauseEnabled(enabled);
            // The base call always runs, but the rebuild happens only on a change. For example,
            // enabling when skipAndPause is already true returns with the graph untouched. The new
            // state is stored only after the rebuild.
            if (skipAndPause == enabled)
            {
                return;
            }
            // The selection is dropped first so focus does not stay on a node that the rebuild may
            // leave out.
            navigation.Deselect();
            UpdateNavigation();

            skipAndPause = enabled;
        }

        public override void InitInstructionsView()
        {
            if (InstructionsView != null)
            {
                // A second call throws instead of adding another instructions view.
                throw new System.Exception("InstructionsView already created, only one allowed on the screen");
            }

            InstructionsView = UIRect.Create<InstructionsViewDesktop>(transform);
        }

        private void UpdateNavigation()
        {
            navigation.Clear();

            // An open dialog takes precedence over the controls, and while one is open the control
            // buttons get no nodes.
            if (startTrainingDialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, startTrainingDialog);
            }
            else if (trainingPausedDialog != null)
            {
                navigation.Deselect();
                navigation.Default = NavigationNodesFactory.CreateDialogNavigation(navigation, trainingPausedDialog);
            }
            else if (trainingCompleteDialog != null)
            {
                // The complete dialog gets no navigation. Default stays null, so UpdateTopology is
                // skipped below.
                navigation.Deselect();
                navigation.Default = null;
            }
            else
            {
                var menuButtonNode = navigation.Add(menuButton.ButtonComponent);
                var increaseResistanceNode = navigation.Add(workoutControlsView.IncreaseResistanceButton.ButtonComponent);
                var resetResistanceNode = navigation.Add(workoutControlsView.ResetResistanceButton.ButtonComponent);
                var decreaseResistanceNode = navigation.Add(workoutControlsView.DecreaseResistanceButton.ButtonComponent);
                // Skip and pause get nodes only while they are interactable; otherwise the nodes
                // stay null and the null-conditional calls below skip them. If skip is disabled
                // but pause is enabled, no node links down to pause.
                Node skipIntervalNode = null;
                if (workoutControlsView.SkipIntervalButton.Interactable)
                {
                    skipIntervalNode = navigation.Add(workoutControlsView.SkipIntervalButton.ButtonComponent);
                }
                Node pauseTrainingNode = null;
                if (workoutControlsView.PauseTrainingButton.Interactable)
                {
                    pauseTrainingNode = navigation.Add(workoutControlsView.PauseTrainingButton.ButtonComponent);
                }

                menuButtonNode.Down(increaseResistanceNode);
                increaseResistanceNode.Up(menuButtonNode).Down(resetResistanceNode);
                resetResistanceNode.Up(increaseResistanceNode).Down(decreaseResistanceNode);
                decreaseResistanceNode.Up(resetResistanceNode).Down(skipIntervalNode);
                skipIntervalNode?.Up(decreaseResistanceNode)?.Down(pauseTrainingNode);
                pauseTrainingNode?.Up(skipIntervalNode);
                navigation.Default = menuButtonNode;
            }

            // Topology is updated only when a default node exists, so the complete dialog case
            // does not reach it.
            if (navigation.Default != null)
            {
                navigation.UpdateTopology();
            }
        }
    }
}
