/*
 * Shows the cycling device-pairing screen: five device source slots (power, speed-to-power, heart
 * rate, cadence and controllable), a save/close button and focus navigation for controller input.
 * Subclasses choose the concrete source view type and may add support buttons. Each slot is
 * registered with a PairedDevicesScreenController that handles the change-device buttons. In
 * first-ride mode, the save button stays disabled until the bike device set has a power source,
 * which Update rechecks about every half second. Navigation is rebuilt after Start and whenever
 * the number of open dialogs changes.
 */
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Clocks;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device.Cycling
{
	public abstract class CyclingPairedDevicesScreenBase : BaseScreen
	{
		private const string IconChat = "Images/Icons/icon-chat";
		private const string IconHelp = "Images/Icons/icon-help";
		private const string CommonPathFormat = "Images/Common/{0}";

		/// <summary>
		/// Added in Awake; Initialize and the click handlers read it.
		/// </summary>
		private PairedDevicesScreenController Controller { get; set; }

		protected DeviceSourceViewBase powerSourceView;
		protected DeviceSourceViewBase speedSourceView;
		protected DeviceSourceViewBase heartRateSourceView;
		protected DeviceSourceViewBase cadenceSourceView;
		protected DeviceSourceViewBase controllableSourceView;
		protected UIImage chevronUpImage;
		protected UIImage chevronDownImage;

		private UILabel orLabel;

		private UINavigation navigation;

		protected UIButton saveAndCloseButton;
		protected UIButton helpButton;
		protected UIButton chatButton;

		/// <summary>
		/// Bottom margin that both panel height formulas subtract.
		/// </summary>
		protected int BottomInset { get; } = 45;

		/// <summary>
		/// Two left panels share the leftover height. For example, with Height 1080 and a title 100
		/// high: (1080 - 100 - 45 - 143) * 0.5 = 396.
		/// </summary>
		protected Vector2 LeftPanelSize
		{
			get
			{
				return new Vector2(447f, (Height - titleView.Height - BottomInset - 143) * 0.5f);
			}
		}

		/// <summary>
		/// Three right panels share the leftover height. With the same numbers: (1080 - 100 - 45 -
		/// 85) / 3 ≈ 283.3.
		/// </summary>
		protected Vector2 RightPanelSize
		{
			get
			{
				return new Vector2(447f, (Height - titleView.Height - BottomInset - 85) / 3);
			}
		}

		private DeviceSetManager deviceSetManager;
		/// <summary>
		/// Time of the last first-ride check; Update compares against it to throttle polling.
		/// </summary>
		private TimeSpan updateValueTimestamp;

		private IUserManager userManager;

		/// <summary>
		/// Returns a screen built from one of the three platform subclasses through BaseScreen's
		/// generic helper.
		/// </summary>
		public static CyclingPairedDevicesScreenBase CreateScreen() => CreateScreen<CyclingPairedDevicesScreenBase, PlatformSpecific.CyclingPairedDevicesScreenDesktop, PlatformSpecific.CyclingPairedDevicesScreenMobile, PlatformSpecific.CyclingPairedDevicesScreenTvOS>();

		protected DevicesTitleView titleView;
		private DialogsView dialogsView;

		protected abstract DeviceSourceViewBase CreateDeviceSourceView();

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<PairedDevicesScreenController>();

			deviceSetManager = IoC.Get<DeviceSetManager>();
			userManager = IoC.Get<IUserManager>();
		}

		/// <summary>
		/// Navigation is built here, after Initialize has created every button it links.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			UpdateNavigation();
		}

		protected override void Initialize()
		{
			base.Initialize();

			CreateBackgroundImage();

			CloseOnEscape = true;

			titleView = UIRect.Create<DevicesTitleView>(transform, "titleView");
			titleView.SetTitle(I18n.Settings.Get("cyclingDevicesScreenTitle"));
			titleView.CloseButtonAction = Close;
			titleView.CloseButton.ButtonComponent.Select();
			UiAnalyticsExtensions.GetAnalytics(titleView.CloseButton)
			.Init("CyclingDevices_ExitScreen", "CyclingPairedDevicesScreen_CloseButton");

			// Each slot is created through the subclass factory, given the controller's change
			// action, typed and registered with the controller under its source type.
			powerSourceView = CreateDeviceSourceView();
			powerSourceView.name = "powerSourceView";
			powerSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
			powerSourceView.SetSourceType(DeviceSourceType.CyclingPower);
			Controller.AddView(DeviceSourceType.CyclingPower, powerSourceView);

			chevronUpImage = UIRect.Create<UIImage>(transform, "chevronUpImage");
			chevronUpImage.name = "chevronUpImage";
			chevronUpImage.Sprite = Resources.Load<Sprite>(string.Format(CommonPathFormat, "chevron-up"));
			chevronUpImage.Size = chevronUpImage.NativeSize * 0.5f;

			chevronDownImage = UIRect.Create<UIImage>(transform, "chevronDownImage");
			chevronDownImage.Sprite = Resources.Load<Sprite>(string.Format(CommonPathFormat, "chevron-down"));
			chevronDownImage.Size = chevronDownImage.NativeSize * 0.5f;

			orLabel = LabelFactory.Create(transform, I18n.Settings.Get("devicesOrLabel"), 19);
			orLabel.Color = Colors.White;
			orLabel.Width = LeftPanelSize.x;

			speedSourceView = CreateDeviceSourceView();
			speedSourceView.name = "speedSourceView";
			speedSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
			speedSourceView.SetSourceType(DeviceSourceType.CyclingSpeedToPower);
			Controller.AddView(DeviceSourceType.CyclingSpeedToPower, speedSourceView);

			heartRateSourceView = CreateDeviceSourceView();
			heartRateSourceView.name = "heartRateSourceView";
			heartRateSourceView.SetSourceType(DeviceSourceType.HeartRate);
			heartRateSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
			Controller.AddView(DeviceSourceType.HeartRate, heartRateSourceView);

			cadenceSourceView = CreateDeviceSourceView();
			cadenceSourceView.name = "cadenceSourceView";
			cadenceSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
			cadenceSourceView.SetSourceType(DeviceSourceType.CyclingCadence);
			Controller.AddView(DeviceSourceType.CyclingCadence, cadenceSourceView);

			controllableSourceView = CreateDeviceSourceView();
			controllableSourceView.name = "controllableSourceView";
			controllableSourceView.ChangeDeviceAction = Controller.ChangeButtonAction;
			controllableSourceView.SetSourceType(DeviceSourceType.CyclingControllable);
			Controller.AddView(DeviceSourceType.CyclingControllable, controllableSourceView);

			dialogsView = UIRect.Create<DialogsView>(transform);
			// A dialog opening or closing rebuilds focus navigation so that focus moves to or from
			// the dialog.
			dialogsView.NumberOfDialogsChanged = UpdateNavigation;

			navigation = AddComponent<UINavigation>();

			saveAndCloseButton = ButtonFactory.CreateBlue(transform, I18n.Settings.Get("saveAndClose"), null, ButtonSize.Plain, ButtonStyle.Plain);
			saveAndCloseButton.name = "saveAndCloseButton";
			// When the build config's IsLorvavoApp flag is set, the button only closes; otherwise
			// StartRide decides between starting the first ride and closing.
			saveAndCloseButton.OnClick.AddListener(() =>
			{
				if (Controller.BuildConfig.IsLorvavoApp)
				{
					Close();
				}
				else
				{
					StartRide();
				}
			});
			saveAndCloseButton.LeftInset = 10;
			saveAndCloseButton.RightInset = 10;
			saveAndCloseButton.SetPreferredWidth();
			UiAnalyticsExtensions.GetAnalytics(saveAndCloseButton)
			.Init("CyclingDevices_LetsStartFirstRide", "CyclingPairedDevicesScreen_SaveAndCloseButton");
		}

		/// <summary>
		/// Closing the screen by any route marks the ride tutorial as completed for the current
		/// user.
		/// </summary>
		public override void Close()
		{
			base.Close();
			userManager.GetUser().RideTutorialCompleted = true;
		}


		private bool firstRide;

		/// <summary>
		/// Returns early only when this is not a first ride and the tutorial is done. If
		/// isFirstRide is false but the tutorial is not completed, first-ride mode still turns on.
		/// The button starts disabled and gray, and then gets its first check at once.
		/// </summary>
		public void SetFirstRide(bool isFirstRide)
		{
			var user = userManager.GetUser();
			if (!isFirstRide && user.RideTutorialCompleted)
				return;

			firstRide = true;
			saveAndCloseButton.Text = I18n.Settings.Get("letsStartFirstRide");
			saveAndCloseButton.ImageComponent.color = Colors.Gray;
			saveAndCloseButton.BorderColor = Colors.White;
			saveAndCloseButton.Interactable = false;
			saveAndCloseButton.SetPreferredWidth();

			CheckIfAbleToFirstRide();
		}

		/// <summary>
		/// Polls at most about every 0.5 seconds, and only in first-ride mode.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			if (firstRide && Clock.SecondsSince(updateValueTimestamp) > 0.5f)
			{
				CheckIfAbleToFirstRide();
			}
		}

		/// <summary>
		/// The button is enabled exactly when the bike device set exists and has a power source.
		/// Colors change only when that state flips, and the timestamp is reset on every call.
		/// </summary>
		private void CheckIfAbleToFirstRide()
		{
			var available = deviceSetManager.BikeDeviceSet?.PowerSource != null;

			if (saveAndCloseButton.Interactable != available)
			{
				saveAndCloseButton.Interactable = available;

				if (available)
				{
					saveAndCloseButton.BackgroundColor = Colors.Green;
					saveAndCloseButton.BorderColor = Colors.White;
				}
				else
				{
					saveAndCloseButton.BackgroundColor = Colors.Gray;
					saveAndCloseButton.BorderColor = Colors.Clear;
				}
			}

			updateValueTimestamp = Clock.Now;
		}

		/// <summary>
		/// Not available on tvOS builds.
		/// </summary>
		private void ChatAction()
		{
			if (!Controller.BuildConfig.IsTvOs)
			{
				AddComponent<ZendeskController>();
			}
		}

		/// <summary>
		/// Called by subclasses that want the help and chat buttons; when it is not called, both
		/// fields stay null.
		/// </summary>
		protected void CreateSupportButtons()
		{
			helpButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("helpButton"),
				Resources.Load<Sprite>(IconHelp), ButtonSize.Plain, ButtonStyle.Plain);
			helpButton.name = "helpButton";
			helpButton.MinWidth = 0f;
			helpButton.LeftInset = 16f;
			helpButton.RightInset = 16f;
			helpButton.Image.Size = helpButton.Image.NativeSize / 2f;
			helpButton.OnClick.AddListener(() =>
			{
				UIUtils.OpenUrl("https://help.example/get-started");
			});
			helpButton.SetPreferredWidth();
			UiAnalyticsExtensions.GetAnalytics(helpButton)
			.Init("CyclingDevices_Help", "CyclingPairedDevicesScreen_HelpButton");

			chatButton = ButtonFactory.CreateWhite25(transform, I18n.Settings.Get("chatNowButton"),
				Resources.Load<Sprite>(IconChat), ButtonSize.Plain, ButtonStyle.Plain);
			chatButton.name = "chatButton";
			chatButton.MinWidth = 0f;
			chatButton.LeftInset = 16f;
			chatButton.RightInset = 16f;
			chatButton.Image.Size = chatButton.Image.NativeSize / 2f;
			chatButton.OnClick.AddListener(ChatAction);
			chatButton.SetPreferredWidth();
			UiAnalyticsExtensions.GetAnalytics(chatButton)
			.Init("CyclingDevices_ChatNow", "CyclingPairedDevicesScreen_ChatNowButton");
		}

		/// <summary>
		/// In first-ride mode the controller starts the first ride; otherwise the screen just
		/// closes.
		/// </summary>
		protected void StartRide()
		{
			if (firstRide)
			{
				Controller.StartFirstRide();
			}
			else
			{
				Close();
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			powerSourceView.Size = LeftPanelSize;
			speedSourceView.Size = LeftPanelSize;
			heartRateSourceView.Size = RightPanelSize;
			cadenceSourceView.Size = RightPanelSize;
			controllableSourceView.Size = RightPanelSize;

			// Power and speed sit left of the center line, and the right column starts 10 to its
			// right, which leaves a 20-wide gutter.
			powerSourceView.Right = Width * 0.5f - 10;
			powerSourceView.Top = titleView.Height;

			chevronUpImage.CenterX = powerSourceView.CenterX;
			chevronUpImage.Top = powerSourceView.Bottom + 16;

			orLabel.CenterX = powerSourceView.CenterX;
			orLabel.CenterY = powerSourceView.Bottom + 48;

			chevronDownImage.CenterX = powerSourceView.CenterX;
			chevronDownImage.Top = powerSourceView.Bottom + 69;

			speedSourceView.Left = powerSourceView.Left;
			// The 96 gap holds the chevrons and the "or" label placed between the two left panels.
			speedSourceView.Top = powerSourceView.Bottom + 96;

			heartRateSourceView.Left = Width * 0.5f + 10;
			heartRateSourceView.Top = titleView.Height;

			cadenceSourceView.Left = heartRateSourceView.Left;
			cadenceSourceView.Top = heartRateSourceView.Bottom + 19;

			controllableSourceView.Left = cadenceSourceView.Left;
			controllableSourceView.Top = cadenceSourceView.Bottom + 19;

			// Aligned 40 from the right edge, on the row under the last right panel.
			saveAndCloseButton.Right = Width - 40;
			saveAndCloseButton.Top = controllableSourceView.Bottom + 19;

			dialogsView.Size = Size;
			dialogsView.Layout(0.5f, 0.5f, 0.5f, 0.5f);
		}

		/// <summary>
		/// Rebuilt from scratch each time. While a dialog is open, only the first dialog's main
		/// button can be focused.
		/// </summary>
		private void UpdateNavigation()
		{
			navigation.Clear();
			if (dialogsView.IsAnyDialogDisplayed)
			{
				navigation.Default = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
				navigation.Deselect();
			}
			else
			{
				var nodePowerEdit = navigation.Add(powerSourceView.ChangeButton.ButtonComponent);
				var nodeSpeedEdit = navigation.Add(speedSourceView.ChangeButton.ButtonComponent);
				var nodeHeartRateEdit = navigation.Add(heartRateSourceView.ChangeButton.ButtonComponent);
				var nodeCadenceEdit = navigation.Add(cadenceSourceView.ChangeButton.ButtonComponent);
				var nodeControllableEdit = navigation.Add(controllableSourceView.ChangeButton.ButtonComponent);
				var nodeSaveAndClose = navigation.Add(saveAndCloseButton.ButtonComponent);
				var nodeClose = navigation.Add(titleView.CloseButton.ButtonComponent);
				// A Unity object converts to false when it is null or destroyed, so missing
				// support buttons give null nodes.
				Node nodeSupportHelp = helpButton ? navigation.Add(helpButton.ButtonComponent) : null;
				Node nodeSupportChat = chatButton ? navigation.Add(chatButton.ButtonComponent) : null;

				nodeClose
				.Left(nodeHeartRateEdit)
				.Right(nodePowerEdit)
				.Down(nodeHeartRateEdit)
				.Up(nodeSaveAndClose);

				nodePowerEdit
				.Left(nodeClose)
				.Right(nodeHeartRateEdit)
				.Down(nodeSpeedEdit)
				.Up(nodeClose);

				// The ?? fallbacks keep links valid when there are no support buttons, e.g. on
				// tvOS Left goes to Close instead of Chat.
				nodeSpeedEdit
				.Left(nodeSupportChat ?? nodeClose)
				.Right(nodeControllableEdit)
				.Down(nodeSupportHelp ?? nodeClose)
				.Up(nodePowerEdit);

				nodeHeartRateEdit
				.Left(nodePowerEdit)
				.Right(nodeClose)
				.Down(nodeCadenceEdit)
				.Up(nodeClose);

				nodeCadenceEdit
				.Left(nodePowerEdit)
				.Right(nodeClose)
				.Down(nodeControllableEdit)
				.Up(nodeHeartRateEdit);

				nodeControllableEdit
				.Left(nodeSpeedEdit)
				.Right(nodeClose)
				.Down(nodeSaveAndClose)
				.Up(nodeCadenceEdit);

				nodeSaveAndClose
				.Left(nodeSupportChat ?? nodeCadenceEdit)
				.Right(nodeClose)
				.Down(nodeClose)
				.Up(nodeControllableEdit);

				nodeSupportHelp?
				.Right(nodeSupportChat ?? nodeSaveAndClose)
				.Left(nodeSpeedEdit)
				.Down(nodeClose)
				.Up(nodeSpeedEdit);

				nodeSupportChat?
				.Left(nodeSupportHelp ?? nodeSpeedEdit)
				.Right(nodeSaveAndClose)
				.Down(nodeClose)
				.Up(nodeSpeedEdit);

				// Focus starts on the power slot's change button.
				navigation.Default = nodePowerEdit;
			}

			navigation.UpdateTopology();
		}
	}
}
