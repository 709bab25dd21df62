/*
 * Shared base for the sensor scan screen. A title bar sits above a scanned-device list on the left
 * and a selected-device panel on the right, with a continue button, optional help and chat
 * buttons, a connecting indicator and a dialog layer. Platform subclasses supply the
 * selected-device panel, and CreateScreen picks the variant. Initialize wires the child views'
 * controllers and callbacks into ScanDevicesScreenController. Much of the class rebuilds the
 * up/down/left/right navigation links whenever the visible buttons may change: list rows, dialogs,
 * connecting state, device changes or show-all visibility.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using static Sydenor.UI.Common.Navigation.NavigationNodesFactory;

namespace Sydenor.UI.Device {
    public abstract class ScanDevicesScreenBase : BaseScreen {
        /// <summary>
        /// BottomInset is the gap below the selected panel, and SideInset is the continue button's
        /// right margin.
        /// </summary>
        protected const int BottomInset = 32;
        protected const int SideInset = 54;

        private const string IconChat = "Images/Icons/icon-chat";
        private const string IconHelp = "Images/Icons/icon-help";

        protected UIWaitingIndicatorView connectingIndicator;

        protected DevicesTitleView TitleView;
        protected SelectedDeviceViewBase SelectedDeviceView;
        protected ScanListView ScannedDevicesListView;
        protected DialogsView dialogsView;

        protected UIButton continueButton;
        protected UIButton chatButton;
        protected UIButton helpButton;

        private UINavigation navigation;
        /// <summary>
        /// Last seen row count; Update compares it with the live child count.
        /// </summary>
        private int itemCount;

        /// <summary>
        /// Each platform builds its own panel. Initialize expects it to expose a Controller and the
        /// buttons UpdateNavigation reads.
        /// </summary>
        public abstract SelectedDeviceViewBase CreateSelectedDeviceView();

        public ScanDevicesScreenController Controller { get; private set; }

        /// <summary>
        /// The desktop, mobile and tvOS variants are passed as type arguments, and the result is
        /// used through the base type. SetSourceType reaches the list and panel controllers that
        /// Initialize assigns, so the screen must already be initialized here.
        /// </summary>
        public static ScanDevicesScreenBase CreateScreen(DeviceSourceType type) {
            var screen =
                CreateScreen<ScanDevicesScreenBase, PlatformSpecific.ScanDevicesScreenDesktop,
                    PlatformSpecific.ScanDevicesScreenMobile, PlatformSpecific.ScanDevicesScreenTvOS>();
            screen.Controller.SetSourceType(type);

            return screen;
        }

        protected override void Awake() {
            base.Awake();

            Controller = AddComponent<ScanDevicesScreenController>();
        }

        protected override void Start() {
            base.Start();

            // The first navigation build happens in Start, once the child views exist.
            UpdateNavigation();
        }

        protected override void Initialize() {
            base.Initialize();

            CreateBackgroundImage();

            CloseOnEscape = true;

            TitleView = UIRect.Create<DevicesTitleView>(transform, "TitleView");
            TitleView.SetTitle(I18n.Settings.Get("connectSensor"));
            TitleView.CloseButtonAction = Close;
            TitleView.CloseButton.GetAnalytics().Init("ScanDevices_ExitScreen", "ScanDevicesScreen_CloseButton");

            ScannedDevicesListView = UIRect.Create<ScanListView>(transform, "ScannedDevicesListView");
            ScannedDevicesListView.SetCornerRadius(16f);
            ScannedDevicesListView.MaskChildren = true;
            ScannedDevicesListView.BackgroundColor = Colors.White;
            // The screen controller reaches the list and panel only through these references,
            // which its Start and SetSourceType use.
            Controller.ScanListViewController = ScannedDevicesListView.Controller;

            SelectedDeviceView = CreateSelectedDeviceView();
            SelectedDeviceView.name = "SelectedDeviceView";
            // Panel actions are routed to the screen controller, which handles disconnection,
            // calibration, trainer selection and debug navigation.
            SelectedDeviceView.DisconnectButtonAction = Controller.TryDisconnectDevice;
            Controller.SelectedDeviceViewController = SelectedDeviceView.Controller;
            SelectedDeviceView.Controller.ShowCalibrationScreenAction = Controller.NavigateToCalibrationScreen;
            SelectedDeviceView.Controller.ShowTrainerSelectionScreenAction =
                Controller.NavigateToTrainerSelectionScreen;
            SelectedDeviceView.Controller.ShowDebugScreenAction = Controller.NavigateToDebugScreen;

            connectingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            connectingIndicator.SetTarget(this);

            continueButton = ButtonFactory.CreateBlue(transform, I18n.General.Get("continueButton"), null);
            continueButton.name = "continueButton";
            // Continue only closes the screen; the controller toggles its visibility every frame.
            continueButton.OnClick.AddListener(() => { Close(); });
            continueButton.LeftInset = 10f;
            continueButton.RightInset = 10f;
            continueButton.SetPreferredWidth();
            continueButton.GetAnalytics().Init("ScanDevices_Continue", "ScanDevicesScreen_ContinueButton");

            dialogsView = UIRect.Create<DialogsView>(transform);
            // Dialog count, list changes and show-all visibility each trigger a navigation
            // rebuild.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            ScannedDevicesListView.OnValueChanged.AddListener(e => { UpdateNavigation(); });

            // The rebuild is deferred one frame, so it reads the panel's button states a frame
            // after the device change is reported.
            SelectedDeviceView.Controller.DeviceChangedAction = () => { StartCoroutine(UpdateNavigationInNextFrame()); };

            SelectedDeviceView.DisplayAllButtonVisibilityChanged = UpdateNavigation;

            navigation = AddComponent<UINavigation>();
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            TitleView.Width = Width;

            // Both panels share one 450x560 size and sit 10 px on either side of the centre line.
            // For example, Width 1280 puts the list at x 180 to 630 and the panel at 650 to 1100.
            var size = new Vector2(450, 560);
            ScannedDevicesListView.Size = size;
            SelectedDeviceView.Size = size;

            ScannedDevicesListView.Right = Width * 0.5f - 10f;
            ScannedDevicesListView.Top = TitleView.Height;

            SelectedDeviceView.Left = Width * 0.5f + 10f;
            SelectedDeviceView.Top = TitleView.Height;

            dialogsView.Size = Size;
            dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);

            continueButton.Right = Width - SideInset;
            // The continue button sits 32 px below the selected panel and 54 px from the right
            // edge.
            continueButton.Top = SelectedDeviceView.Bottom + BottomInset;
        }

        protected override void Update() {
            base.Update();

            // The list's child count is polled each frame, and navigation is rebuilt when rows
            // appear or disappear.
            if (itemCount != ScannedDevicesListView.Content.transform.childCount) {
                UpdateNavigation();

                itemCount = ScannedDevicesListView.Content.transform.childCount;
            }
        }

        public void UpdateNavigation() {
            // While navigation is disabled, the previous nodes are left untouched.
            if (!navigation.enabled) {
                return;
            }

            // Every build starts from an empty graph, so no links from the previous build survive.
            navigation.Clear();

            // While connecting, the cancel button is the only node added.
            if (connectingIndicator.Active) {
                navigation.Default = navigation.Add(connectingIndicator.cancelButton.ButtonComponent);
                navigation.UpdateTopology();

                return;
            }

            // An open dialog likewise limits navigation to the first dialog's main button, and the
            // current selection is cleared.
            if (dialogsView.IsAnyDialogDisplayed) {
                navigation.Default = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Deselect();
                navigation.UpdateTopology();

                return;
            }

            // An optional button gets a node only when it is active in the hierarchy and is null
            // otherwise. The links below use ?. and ?? so missing buttons drop out of every chain.
            var displayAllNode = SelectedDeviceView.DisplayAllButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DisplayAllButton.ButtonComponent)
                : null;

            var titleNode = navigation.Add(TitleView.CloseButton.ButtonComponent);

            var calibrationNode = SelectedDeviceView.CalibrationButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.CalibrationButton.ButtonComponent)
                : null;

            var tranerNode = SelectedDeviceView.ChangeTrainerButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.ChangeTrainerButton.ButtonComponent)
                : null;

            var unpairNode = SelectedDeviceView.DisconnectButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DisconnectButton.ButtonComponent)
                : null;

            var debugNode = SelectedDeviceView.DebugButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DebugButton.ButtonComponent)
                : null;

            // Help and chat exist only if a subclass called CreateSupportButtons. The Unity bool
            // check covers both unassigned and destroyed buttons.
            var helpNode = helpButton && helpButton.ActiveInHierarchy ? navigation.Add(helpButton.ButtonComponent) : null;
            var chatNode = chatButton && chatButton.ActiveInHierarchy ? navigation.Add(chatButton.ButtonComponent) : null;
            var continueNode = continueButton.ActiveInHierarchy ? navigation.Add(continueButton.ButtonComponent) : null;

            var (listNodes, listStartNode, listEndNode) = navigation.GetListNodes(ScannedDevicesListView);

            // Fallback chains pick the nearest visible target. For example, with only close and
            // disconnect shown, actionsStartNode and btnDownNode are both the disconnect node, so
            // Down from the title lands there.
            var actionsStartNode = tranerNode ?? calibrationNode ?? debugNode ?? unpairNode ?? displayAllNode ?? titleNode;
            var supportStartNode = displayAllNode ?? actionsStartNode ?? listStartNode;
            var btnDownNode = displayAllNode ?? tranerNode ?? calibrationNode ?? unpairNode ?? debugNode ?? continueNode ?? listStartNode;

            // The title node always exists, so it anchors the chains as their final fallback.
            titleNode
                .Left(supportStartNode)
                .Right(listStartNode ?? actionsStartNode)
                .Down(btnDownNode)
                .Up(displayAllNode ?? continueNode ?? unpairNode ?? debugNode ?? titleNode);

            calibrationNode
                ?.Left(listStartNode)
                .Right(titleNode)
                .Down(tranerNode ?? unpairNode).Up(titleNode);

            tranerNode
                ?.Left(listStartNode)
                .Right(titleNode)
                .Down(unpairNode)
                .Up(calibrationNode ?? titleNode);

            unpairNode
                ?.Left(debugNode ?? listStartNode)
                .Right(titleNode)
                .Down(continueNode ?? titleNode)
                .Up(tranerNode ?? calibrationNode ?? titleNode);

            displayAllNode
                ?.Left(listStartNode)
                .Right(titleNode)
                .Down(chatNode)
                .Up(titleNode);

            debugNode
                ?.Left(listStartNode)
                .Right(unpairNode)
                .Down(continueNode)
                .Up(titleNode);

            helpNode
                ?.Left(listStartNode)
                .Right(chatNode ?? displayAllNode ?? continueNode ?? unpairNode)
                .Down(titleNode)
                .Up(listEndNode ?? titleNode);

            chatNode
                ?.Left(helpNode ?? listStartNode)
                .Right(displayAllNode ?? continueNode ?? unpairNode).Down(titleNode)
                .Up(listEndNode ?? titleNode);

            continueNode?
                .Left(chatNode ?? unpairNode)
                .Right(titleNode)
                .Down(titleNode)
                .Up(unpairNode);

            // List rows are linked by CreateListNavigation, which is given the title node, the
            // first action node and the first support button.
            CreateListNavigation(listNodes, titleNode, actionsStartNode ?? titleNode, helpNode ?? chatNode, null);

            // Initial focus goes to the close button.
            navigation.Default = titleNode;
            navigation.UpdateTopology();
        }

        public override void OnEscape() {
            // Escape during a connection cancels the attempt instead of closing the screen.
            if (connectingIndicator.Active) {
                Controller.CancelConnectingToDevice();
                return;
            }

            base.OnEscape();
        }

        public virtual void ShowConnectingProgress(bool connecting) {
            if (connecting) {
                connectingIndicator.Show(Controller.CancelConnectingToDevice);
                connectingIndicator.SetLabel(I18n.Settings.Get("devicesConnecting"));
                // The cancel button is selected at once, and the UpdateNavigation call below makes
                // it the only node.
                connectingIndicator.cancelButton.ButtonComponent.Select();
            }
            else {
                connectingIndicator.Hide();
            }

            UpdateNavigation();
        }

        public void ShowContinueButton(bool active) {
            continueButton.Active = active;
        }

        private void ChatAction() {
            // Chat does nothing on tvOS; elsewhere each click adds a new chat component to the
            // screen.
            if (Controller.BuildConfig.IsTvOs) {
                return;
            }

            AddComponent<ZendeskController>();
        }

        /// <summary>
        /// Called only by subclasses that show support buttons. Icons are drawn at half their
        /// native size, so a 48x48 sprite shows at 24x24.
        /// </summary>
        protected void CreateSupportButtons() {
            helpButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("helpButton"),
                Resources.Load<Sprite>(IconHelp));
            helpButton.name = "helpButton";
            helpButton.MinWidth = 0f;
            helpButton.LeftInset = 16f;
            helpButton.RightInset = 16f;
            helpButton.Image.Size = helpButton.Image.NativeSize / 2f;
            helpButton.OnClick.AddListener(() => { UIUtils.OpenUrl("https://bit.ly/KBGetStarted"); });
            helpButton.SetPreferredWidth();
            helpButton.GetAnalytics().Init("ScanDevices_Help", "ScanDevicesScreen_HelpButton");

            chatButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("chatNowButton"),
                Resources.Load<Sprite>(IconChat));
            chatButton.name = "chatButton";
            chatButton.MinWidth = 0f;
            chatButton.LeftInset = 16f;
            chatButton.RightInset = 16f;
            chatButton.Image.Size = chatButton.Image.NativeSize / 2f;
            chatButton.OnClick.AddListener(ChatAction);
            chatButton.SetPreferredWidth();
            chatButton.GetAnalytics().Init("ScanDevices_ChatNow", "ScanDevicesScreen_ChatNowButton");
        }

        private IEnumerator UpdateNavigationInNextFrame() {
            // Yielding null resumes on the next frame.
            yield return null;

            UpdateNavigation();
        }
    }
}
