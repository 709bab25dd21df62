/*
 * Hosts the three automatic-connection states as full-size overlapping child views plus a close
 * button, and switches between them by toggling Hidden. Awake adds the controller component that
 * Initialize then wires every button to. The Show methods select which view is visible, and each
 * also re-initializes the close button's analytics for that state. They are virtual so platform
 * subclasses can act after the switch.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    using RemoteAnalytics;
    
    public class DeviceAutomaticConnectionScreenBase : BaseScreen
    {
        private DeviceAutomaticConnectionScreenController controller;

        protected UIButton CloseButton;
        protected DeviceAutomaticConnectionConnectedView ConnectedView;
        protected DeviceAutomaticConnectionConnectingView ConnectingView;
        protected DeviceAutomaticConnectionErrorView ErrorView;

        protected override void Awake()
        {
            base.Awake();
            // Initialize reads controller to wire every button, so the component must be added
            // here first.
            controller = AddComponent<DeviceAutomaticConnectionScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            ConnectingView = Create<DeviceAutomaticConnectionConnectingView>(transform);
            // All three manual-selection buttons share controller.SkipSelectManually.
            ConnectingView.SelectManuallyButtonAction = controller.SkipSelectManually;

            ConnectedView = Create<DeviceAutomaticConnectionConnectedView>(transform);
            ConnectedView.SelectManuallyButtonAction = controller.SkipSelectManually;
            // On the IsLorvavoApp build the continue button only closes this screen; otherwise it
            // goes on to StartRide.
            ConnectedView.ConnectedContinueButtonAction = () =>
            {
                if (controller.BuildConfig.IsLorvavoApp)
                {
                    Close();    
                }
                else
                {
                    controller.StartRide();
                }
            };

            ErrorView = Create<DeviceAutomaticConnectionErrorView>(transform);
            ErrorView.SelectManuallyButtonAction = controller.SkipSelectManually;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = nameof(CloseButton);
            CloseButton.Size = new Vector2(32, 32);
            CloseButton.Image.Size = new Vector2(19, 19);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            // Goes through controller.Close, which cancels a running scan before closing; the
            // continue path on the IsLorvavoApp build calls this screen's Close directly.
            CloseButton.OnClick.AddListener(controller.Close);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The views all fill the screen; only Hidden decides which one is seen.
            ConnectingView.Size = Size;
            
            ConnectedView.Size = Size;

            ErrorView.Size = Size;

            // Keeps the close button centered 88 px from the right and top edges.
            CloseButton.Center = new Vector2(Width - 88, 88);
        }

        /// <summary>
        /// Exactly one view is left visible, and the close button's analytics are tagged with the
        /// connecting state.
        /// </summary>
        public virtual void ShowConnectingView()
        {
            CloseButton.GetAnalytics().Init("Autoconnecting_ExitScreen", "DeviceAutomaticConnectionScreenConnecting_CloseButton").WithDisplayedViewName("connecting");
            ConnectingView.Hidden = false;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = true;
        }

        public virtual void ShowConnectedView(string deviceName)
        {
            CloseButton.GetAnalytics().Init("CongratulationsReadyToRide_ExitScreen", "DeviceAutomaticConnectionScreenConnected_CloseButton").WithDisplayedViewName("connected");
            ConnectingView.Hidden = true;
            ConnectedView.Hidden = false;
            ErrorView.Hidden = true;

            // The name is set after the switch; SetDevice also re-trims the label so layout uses
            // its new size.
            ConnectedView.SetDevice(deviceName);
        }

        public virtual void ShowErrorView()
        {
            CloseButton.GetAnalytics().Init("AutoconnectUnsuccessful_ExitScreen", "DeviceAutomaticConnectionScreenError_CloseButton").WithDisplayedViewName("error");
            ConnectingView.Hidden = true;
            ConnectedView.Hidden = true;
            ErrorView.Hidden = false;
        }
    }
}
