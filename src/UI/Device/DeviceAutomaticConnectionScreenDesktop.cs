/*
 * Adds a UINavigation component to the screen and rebuilds its node graph each time the visible
 * state changes, linking the close button with the visible view's buttons. Each Show override runs
 * the base switch first and then UpdateNavigation. UpdateNavigation clears the graph and lets the
 * first helper whose view is visible add nodes, links and the default node. Nothing is rebuilt
 * while the component is disabled.
 */
using Sydenor.UI.Common.Navigation;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceAutomaticConnectionScreenDesktop : DeviceAutomaticConnectionScreenBase
    {
        private UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            // Rebuilds once at Start so the graph matches whichever view is showing by then.
            UpdateNavigation();
        }

        public override void ShowConnectingView()
        {
            base.ShowConnectingView();

            UpdateNavigation();
        }

        public override void ShowConnectedView(string deviceName)
        {
            base.ShowConnectedView(deviceName);

            UpdateNavigation();
        }

        public override void ShowErrorView()
        {
            base.ShowErrorView();

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            if (!navigation.enabled)
            {
                return;
            }

            navigation.Clear();

            // Each helper returns false for a hidden view, and the || stops at the first true, so
            // at most one view adds nodes. UpdateTopology runs only when one did; if all views are
            // hidden the graph stays empty.
            if (UpdateNavigationConnectingView() || UpdateNavigationConnectedView() || UpdateNavigationErrorView())
            {
                navigation.UpdateTopology();
            }
        }

        private bool UpdateNavigationConnectingView()
        {
            if (ConnectingView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var selectManuallyButtonNode = navigation.Add(ConnectingView.SelectManuallyButton.ButtonComponent);

            // The close button sits at the top right and the manual button at the bottom left, so
            // left or down from close reaches it, and right or up returns.
            closeButtonNode.Left(selectManuallyButtonNode).Down(selectManuallyButtonNode);
            selectManuallyButtonNode.Right(closeButtonNode).Up(closeButtonNode);

            navigation.Default = selectManuallyButtonNode;

            return true;
        }

        private bool UpdateNavigationConnectedView()
        {
            if (ConnectedView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var continueButtonNode = navigation.Add(ConnectedView.ConnectedContinueButton.ButtonComponent);
            var selectManuallyButtonNode = navigation.Add(ConnectedView.SelectManuallyButton.ButtonComponent);

            // Down from close goes to continue. Both lower buttons go up to close and link to each
            // other left and right, and focus starts on continue.
            closeButtonNode.Down(continueButtonNode);

            continueButtonNode.Left(selectManuallyButtonNode).Up(closeButtonNode);
            selectManuallyButtonNode.Right(continueButtonNode).Up(closeButtonNode);

            navigation.Default = continueButtonNode;

            return true;
        }

        private bool UpdateNavigationErrorView()
        {
            if (ErrorView.Hidden)
            {
                return false;
            }

            var closeButtonNode = navigation.Add(CloseButton.ButtonComponent);
            var selectManuallyButtonNode = navigation.Add(ErrorView.SelectManuallyButton.ButtonComponent);

            // Same two-button links as the connecting view, with focus starting on the
            // manual-selection button.
            closeButtonNode.Left(selectManuallyButtonNode).Down(selectManuallyButtonNode);
            selectManuallyButtonNode.Right(closeButtonNode).Up(closeButtonNode);

            navigation.Default = selectManuallyButtonNode;

            return true;
        }
    }
}
