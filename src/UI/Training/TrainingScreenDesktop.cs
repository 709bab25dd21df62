/*
 * Builds the desktop training screen. It supplies the desktop variants of the sub-views, adds a
 * lap button, adjusts chart and statistics visibility to the UI scale, and keeps a
 * keyboard/controller navigation graph across the toolbar buttons, the rider finder, the
 * altitude-chart pin and any open dialogs. The graph is rebuilt by UpdateNavigation after every
 * change that can add or remove a focusable element: toggles, dialog count changes, the pin being
 * created, rider list scrolling and video-mode or change-view visibility. Each rebuild clears the
 * graph, adds nodes only for active elements, links them and picks a default focus.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Dialog.RideNext;
using Sydenor.UI.Training.Instructions;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Training
{
    public class TrainingScreenDesktop : TrainingScreenBase
    {
        /// <summary>
        /// Added as a component in Initialize; UpdateNavigation reads it directly, so it has to
        /// exist before any rebuild runs.
        /// </summary>
        protected UINavigation navigation;

        #region Init
        private const string LapButtonIconPath = "Images/Icons/icon-lap";

        public UIButton LapButton { get; private set; }

        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewDesktop>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewDesktop>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewDesktop>(transform);
        }

        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<DetailMagnetView>(transform);
        }

        protected override InstructionsViewBase CreateInstructionslView()
        {
            return UIRect.Create<InstructionsViewDesktop>(transform);
        }

        /// <summary>
        /// Rebuilds navigation once the base start-up has finished, so the first graph reflects the
        /// initial button states.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Assigned with '=', so it replaces any handler already stored in MainRiderPinCreated.
            // Without it the pin node would not appear in the graph once the pin exists.
            AltitudeChart.MainRiderPinCreated = UpdateNavigation;

            // The lap button is created here rather than in the base class, which is why the
            // desktop layout and navigation handle it separately.
            LapButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(LapButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            LapButton.name = "LapButton";
            // Halves the icon's native size, so a 48x48 sprite is drawn at 24x24.
            LapButton.Image.Size = LapButton.Image.NativeSize / 2;
            // Each click asks the controller to record a new lap and then displays the lap that
            // came back.
            LapButton.OnClick.AddListener(() => {
                Lap lap = Controller.CreateLap();
                ShowLap(lap);
            });

            // Rider rows scrolling in or out change which list nodes exist, so the graph is
            // rebuilt.
            FindRiderView.RidersListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            // Moving the dialogs to the last sibling draws them above everything created so far,
            // including the lap button added just before.
            dialogsView.SetAsLastSibling();
            navigation = AddComponent<UINavigation>();
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
            OnRideNextVariantShow = UpdateNavigation;
        }
        #endregion

        public override void UpdateLapButton(bool isMultiLap)
        {
            base.UpdateLapButton(isMultiLap);

            // we should display lap button only on trainings, not tutorials
            LapButton.Active = !isMultiLap && !Controller.TutorialMode;
        }

        #region Visibility

        /// <summary>
        /// Decides which charts share the screen with statistics. With statistics hidden, the main
        /// altitude chart is always shown and the detail chart and nearby list follow their flags.
        /// With statistics shown, the same happens up to scale 1.1, and above that all three are
        /// hidden. Statistics switch to the big size from scale 1.3. So at scale 1.2 the charts are
        /// hidden and statistics stay small, and at 1.3 they turn big.
        /// </summary>
        protected override void UpdateViewsVisibility()
        {
            if (!StatisticsView.Active)
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
            }
            else
            {
                const float ScaleThresholdAllReduce = 1.1f;
                const float ScaleThresholdSizeBig = 1.3f;
                float scale = Controller.UIScale;
                if (scale <= ScaleThresholdAllReduce)
                {
                    Controller.AltitudeChartController.SetVisibility(true);
                    Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                    Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList);
                }
                else
                {
                    Controller.AltitudeChartController.SetVisibility(false);
                    Controller.DetailAltitudeChartController.SetVisibility(false);
                    Controller.NearbyRidersController.SetVisibility(false);
                }
                Controller.StatisticsController.SetSize(scale >= ScaleThresholdSizeBig);
            }

            // Runs the base logic only after the controllers have been given their visibility and
            // size.
            base.UpdateViewsVisibility();
        }

        public override void ToggleFindRider()
        {
            base.ToggleFindRider();
            // Finder visibility decides whether the search input, gender filter and rider list
            // nodes exist, so the graph must be rebuilt.
            UpdateNavigation();
        }

        public override void ToggleStatistics()
        {
            base.ToggleStatistics();
            UpdateNavigation();
        }
        #endregion

        /// <summary>
        /// Lays out the top-right row from right to left: the lap button sits 10 units left of the
        /// pause button. The change-view button goes 10 units left of the lap button when it is
        /// active, otherwise left of the pause button. The video-mode buttons are placed relative
        /// to the change-view button.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LapButton.Top = 10;
            LapButton.Right = pauseButton.Left - 10;
            LayoutChangeViewButton((LapButton.Active ? LapButton : pauseButton).Left - 10);
            LayoutVideoModeButtons(changeViewModeButton);
        }

        public override bool ShowVideoModeButtons
        {
            get { return showVideoModeButtons; }
            set
            {
                // Only a real change forwards to the base and rebuilds navigation, so repeated
                // sets of the same value cost nothing.
                if (showVideoModeButtons != value)
                {
                    base.ShowVideoModeButtons = value;
                    UpdateNavigation();
                }
            }
        }

        public override void SetChangeViewModeButtonVisible(bool visible)
        {
            // Active is compared before and after the base call, so the graph is rebuilt only when
            // the button's visibility actually changed.
            bool wasVisible = changeViewModeButton.Active;
            base.SetChangeViewModeButtonVisible(visible);
            bool isVisible = changeViewModeButton.Active;
            if (wasVisible != isVisible)
            {
                UpdateNavigation();
            }
        }

        #region Navigation
        public void UpdateNavigation()
        {
            // With navigation disabled the graph is left as it was.
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();
            var menuNode = navigation.Add(menuButton.ButtonComponent);
            var pauseNode = pauseButton.Active ? navigation.Add(pauseButton.ButtonComponent) : null;
            var lapNode = LapButton.Active ? navigation.Add(LapButton.ButtonComponent) : null;
            var changeViewNode = changeViewModeButton.Active ? navigation.Add(changeViewModeButton.ButtonComponent) : null;
            var frontNode = ShowVideoModeButtons ? navigation.Add(videoModeFrontButton.ButtonComponent) : null;
            var panoNode = ShowVideoModeButtons ? navigation.Add(videoModePanoButton.ButtonComponent) : null;
            var rearNode = ShowVideoModeButtons ? navigation.Add(videoModeRearButton.ButtonComponent) : null;
            var valuesNode = navigation.Add(currentValuesView.ButtonComponent);
            // Input and filter nodes need the finder to be active in the hierarchy, not merely
            // active itself.
            var inputNode = FindRiderView == null || !FindRiderView.ActiveInHierarchy
                ? null : navigation.Add(FindRiderView.SearchInputField.InputFieldComponent);
            var filterNode = FindRiderView == null || !FindRiderView.ActiveInHierarchy
                ? null : navigation.Add(FindRiderView.GenderFilterSelectionDropdown.ButtonComponent);
            // The pin is focusable only when it exists and the chart's controller allows dragging
            // it.
            var pinNode = AltitudeChart.MainRiderPin == null || !((TrainingAltitudeChartController)AltitudeChart.Controller).AllowPinDrag
                ? null : navigation.Add(AltitudeChart.MainRiderPin.Button.ButtonComponent);

            (Node startDialogNode, Node endDialogNode, bool areTwoDialogs) = GetRideNextButtonNodes();
            List<Node> riderNodes = null;
            Node firstRiderNode = null;
            Node lastRiderNode = null;
            // Rider list nodes are collected only when no dialog start node exists, so dialogs
            // take over vertical movement.
            if (startDialogNode == null)
            {
                (riderNodes, firstRiderNode, lastRiderNode) = GetRiderListNodes();
            }

            // Each fallback chain picks the nearest existing neighbour when some buttons are
            // inactive. For example, with the lap button hidden and pause shown, lapPausePlayNode
            // resolves to pauseNode, so the change-view button's right neighbour becomes pause.
            // Vertically, up prefers the pin, then the last dialog, then the last rider. Down
            // prefers the first dialog, then the first rider, then the pin.
            Node topNode = pinNode ?? endDialogNode ?? lastRiderNode;
            Node bottomNode = startDialogNode ?? firstRiderNode ?? pinNode;
            Node pausePlayNode = pauseNode ?? menuNode;
            Node lapPausePlayNode = lapNode ?? pausePlayNode;
            Node changeViewLapPausePlayNode = changeViewNode ?? lapPausePlayNode ?? pausePlayNode;
            Node frontChangeViewLapPausePlayNode = frontNode ?? changeViewLapPausePlayNode;
            Node panoFrontChangeViewLapPausePlayNode = panoNode ?? frontChangeViewLapPausePlayNode;
            Node rearPanoFrontChangeViewLapPausePlayNode = rearNode ?? panoFrontChangeViewLapPausePlayNode;
            Node filtInptRearPanoLeftNode = filterNode ?? inputNode ?? valuesNode;
            Node rightNode = rearNode ?? filtInptRearPanoLeftNode;
            Node leftNode = panoNode ?? rearNode ?? filtInptRearPanoLeftNode;
            Node frontLeftNode = frontNode ?? panoNode ?? rearNode ?? filtInptRearPanoLeftNode;
            Node leftChangeViewNode = changeViewNode ?? frontLeftNode ?? filtInptRearPanoLeftNode;
            Node lapLeftNode = lapNode ?? leftChangeViewNode ?? filtInptRearPanoLeftNode;
            Node rightLapPausePlayNode = pauseNode ?? lapNode ?? leftChangeViewNode ?? filtInptRearPanoLeftNode;

            // Moving right runs values, input, filter, rear, pano, front, change-view, lap, pause,
            // menu and wraps back to values. Moving left runs the same ring in reverse. Missing
            // nodes are skipped through the fallbacks above.
            valuesNode.Left(menuNode).Right(inputNode ?? rearPanoFrontChangeViewLapPausePlayNode).Down(bottomNode).Up(topNode);
            filterNode?.Left(inputNode).Right(rearPanoFrontChangeViewLapPausePlayNode).Down(bottomNode).Up(topNode);
            inputNode?.Left(valuesNode).Right(filterNode ?? rearPanoFrontChangeViewLapPausePlayNode).Down(bottomNode).Up(topNode);

            changeViewNode?.Left(frontLeftNode).Right(lapPausePlayNode).Down(bottomNode).Up(topNode);
            frontNode?.Left(leftNode).Right(changeViewLapPausePlayNode).Down(bottomNode).Up(topNode);
            panoNode?.Left(rightNode).Right(frontChangeViewLapPausePlayNode).Down(bottomNode).Up(topNode);
            rearNode?.Left(filtInptRearPanoLeftNode).Right(panoFrontChangeViewLapPausePlayNode).Down(bottomNode).Up(topNode);
            lapNode?.Left(leftChangeViewNode).Right(pausePlayNode).Down(bottomNode).Up(topNode);
            pauseNode?.Left(lapLeftNode).Right(menuNode).Down(bottomNode).Up(topNode);
            menuNode.Left(rightLapPausePlayNode).Right(valuesNode).Down(bottomNode).Up(topNode);

            // When no dialog or rider nodes exist, the pin's up and down both lead to the menu
            // button.
            pinNode?.Down(menuNode).Up(endDialogNode ?? lastRiderNode ?? menuNode);

            Node bottomRightNode = changeViewLapPausePlayNode;

            // The two-dialog case comes only from GetDialogNodes and the single-dialog case only
            // from GetVariantNodes. The list branch therefore runs only when startDialogNode is
            // null, which is also the only case where riderNodes has been filled.
            if (startDialogNode != null && areTwoDialogs)
            {
                NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, startDialogNode, endDialogNode, pinNode ?? bottomRightNode, bottomRightNode);
            }
            else if (startDialogNode != null && !areTwoDialogs)
            {
                // The ride-next variant's two buttons point at each other in all four directions,
                // so focus stays inside that view.
                startDialogNode.Right(endDialogNode)
                    .Left(endDialogNode)
                    .Up(endDialogNode)
                    .Down(endDialogNode);
                endDialogNode?.Left(startDialogNode)
                    .Right(startDialogNode)
                    .Up(startDialogNode)
                    .Down(startDialogNode);
            }
            else if (FindRiderView != null && FindRiderView.Active)
            {
                NavigationNodesFactory.CreateListNavigation(riderNodes, valuesNode, null, pinNode ?? bottomRightNode, bottomRightNode);
            }

            if (startDialogNode != null)
            {
                // Clears the current selection before making the dialog's main button the default
                // focus.
                navigation.Deselect();
                navigation.Default = startDialogNode;
            }
            else
            {
                navigation.Default = menuNode;
            }

            // Applies all links set above; nothing takes effect until this call.
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Scans the dialogs, skipping null ones, results dialogs and dialogs without a main
        /// button. The first remaining dialog gives the start node, but only if its button is
        /// active; otherwise the scan stops with no start node. The backward scan takes the last
        /// remaining dialog's button whether or not it is active. As a result the end node can be
        /// set while the start node is null. The flag returned is true in every case.
        /// </summary>
        private (Node startDialogNode, Node endDialogNode, bool areTwoDialogs) GetDialogNodes()
        {
            Node startDialogNode = null;
            Node endDialogNode = null;

            for (int index = 0; index < dialogsView.GetDialogsCount(); index++)
            {
                var dialog = dialogsView.GetDialog(index);
                if (dialog == null || dialog is ResultsDialog || dialog.MainButton == null)
                {
                    continue;
                }
                if (dialog.MainButton == null || !dialog.MainButton.Active)
                {
                    break;
                }
                startDialogNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }

            for (int index = dialogsView.GetDialogsCount() - 1; index >= 0; index--)
            {
                var dialog = dialogsView.GetDialog(index);
                if (dialog == null || dialog is ResultsDialog || dialog.MainButton == null)
                {
                    continue;
                }
                endDialogNode = navigation.Add(dialog.MainButton.ButtonComponent);
                break;
            }

            return (startDialogNode, endDialogNode, true);
        }

        private (Node startDialogNode, Node endDialogNode, bool areTwoDialogs) GetVariantNodes()
        {
            Node startDialogNode = null;
            Node endDialogNode = null;

            // Only the first RideNextView found among the children is used. Its main and right
            // buttons become the start and end nodes.
            var rideNextView = GetComponentInChildren<RideNextView>();
            if (null != rideNextView)
            {
                startDialogNode = navigation.Add(rideNextView.MainButton.ButtonComponent);
                endDialogNode = navigation.Add(rideNextView.RightButton.ButtonComponent);
            }

            return (startDialogNode, endDialogNode, false);
        }

        private (Node startDialogNode, Node endDialogNode, bool areTwoDialogs) GetRideNextButtonNodes()
        {
            (Node startDialogNode, Node endDialogNode, bool areTwoDialogs ) = GetDialogNodes();
            // Falls back to the ride-next view only when the dialog scan produced neither node.
            if (startDialogNode == null && endDialogNode == null)
            {
                return GetVariantNodes();
            }

            return (startDialogNode, endDialogNode, areTwoDialogs);
        }

        private (List<Node> list, Node firstNode, Node lastNode) GetRiderListNodes()
        {
            // The rider list is used only with no dialogs open and the finder active. Otherwise an
            // empty list and null ends are returned.
            return dialogsView.GetDialogsCount() == 0 && FindRiderView != null && FindRiderView.Active
                ? NavigationNodesFactory.GetListNodes(navigation, FindRiderView.RidersListView)
                : (new List<Node>(), null, null);
        }
#endregion
    }
}
