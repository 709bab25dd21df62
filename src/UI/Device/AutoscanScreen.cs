/*
 * A full-screen overlay shown during automatic device scanning. It has a title bar with a close
 * button and a waiting indicator whose label follows the scan stage passed to SetProgress. The
 * close button and escape both invoke CloseAction, and the close button also closes the screen
 * itself. A UINavigation component links the close and cancel buttons for directional input. A
 * controller component is attached to the same game object in Awake.
 */
using Sydenor.Backend.Device.Autoscan;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Device
{
    public class AutoscanScreen : BaseScreen
    {
        private const int TitleHeight = 99;

        private AutoscanScreenController Controller { get; set; }

        private DevicesTitleView titleView;

        private UIWaitingIndicatorView connectingIndicator;
        private UIRect background;

        private UINavigation navigation;

        public System.Action CloseAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = gameObject.AddComponent<AutoscanScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            // background is used for navigation
            background = UIRect.Create<UIRect>(transform);

            // titleView
            titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
            titleView.SetTitle(I18n.Settings.Get("devicesScanScreenTitle"));
            // CloseAction runs before Close, so the callback sees the screen while it is still
            // open.
            titleView.CloseButtonAction = () =>
            {
                CloseAction?.Invoke();
                Close();
            };
            titleView.Height = TitleHeight;


            connectingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"));

            InitializeNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            background.Size = Size;
            titleView.Width = Width;

            // On every layout pass the indicator is retargeted to the full-size background and
            // shown again, with OnEscape passed as its callback.
            connectingIndicator.SetTarget(background);
            connectingIndicator.Show(OnEscape);
        }

        public override void OnEscape()
        {
            base.OnEscape();

            // After the base escape handling, CloseAction is invoked, the same callback the title
            // close button uses.
            CloseAction?.Invoke();
        }

        public void SetProgress(AutoscanProgress progress)
        {
            switch (progress)
            {
                // None shares the searching label with Scan. Any enum value not listed throws.
                case AutoscanProgress.None:
                case AutoscanProgress.Scan:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanSearchingDevicesLabel"));
                    break;
                case AutoscanProgress.ConnectPower:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingPowerLabel"));
                    break;
                case AutoscanProgress.ConnectOther:
                    connectingIndicator.SetLabel(I18n.Settings.Get("deviceAutoScanConnectingOtherLabel"));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private void InitializeNavigation()
        {
            navigation = gameObject.AddComponent<UINavigation>();

            // If the navigation component is disabled, no nodes are registered.
            if (!navigation.enabled) return;

            // The cancel node is the default, so focus starts on cancel.
            var closeNode = navigation.Add(titleView.CloseButton.ButtonComponent);
            var cancelNode = navigation.Add(connectingIndicator.cancelButton.ButtonComponent);
            navigation.Default = cancelNode;

            // Up and down both point at the other node, so either direction toggles between the
            // two buttons.
            closeNode.Up(cancelNode).Down(cancelNode);
            cancelNode.Up(closeNode).Down(closeNode);

            navigation.UpdateTopology();
        }
    }
}
