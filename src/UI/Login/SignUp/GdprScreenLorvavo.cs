/*
 * Shows the sign-up consent screen for Lorvavo accounts. At first it shows only a centred panel
 * for signing in with an existing account. ShowNewAccountView adds a second panel with a not-found
 * title, consent text, a yes/no toggle and a create-account button, and the two panels then sit
 * side by side about the centre. A GdprScreenLorvavoController component added in Awake does the
 * work behind the buttons: create account calls its LoginAndNavigateAsync, and the login button
 * calls NavigateToLoginScreen. Three dialog methods show info dialogs whose only button quits the
 * application.
 */
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.LorvaVo;
using Sydenor.UI.Common;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Login;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using Sydenor.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login.SignUp
{
    public class GdprScreenLorvavo : BaseSignUpScreen
    {
        /// <summary>
        /// Content is 364 wide inside 412-wide panels, which leaves (412 - 364) / 2 = 24 on each
        /// side, the same as RegularSpacing.
        /// </summary>
        private const int ContentWidth = 364;
        private const int RegularSpacing = 24;
        private const int SmallSpacing = 16;
        private const int LargeSpacing = 40;

        private UIView newAccountBackgroundView;
        private UIView existingAccountBackgroundView;
        private UIButton closeButton;
        private UILabel newAccountTitleLabel;
        private UILabel gdprTitleLabel;
        private UILabel gdprDescriptionLabel;
        private UIInputField agreeInputField;
        private UIToggleBar agreeToggleBar;
        private UIButton createAccountButton;
        private UILabel existingAccountTitleLabel;
        private UILabel existingAccountDescriptionLabel;

        public UIButton LoginButton;

        private DialogsView dialogsView;

        private GdprScreenLorvavoController controller;

        /// <summary>
        /// Set only by ShowNewAccountView; it chooses between the one-panel and two-panel branches
        /// of LayoutChildren.
        /// </summary>
        private bool showNewAccountView;

        protected override void Awake()
        {
            base.Awake();
            // Initialize reads controller.BuildConfig and the button lambdas call the controller,
            // so the controller has to exist by then.
            controller = this.AddComponent<GdprScreenLorvavoController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            closeButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(25, 25);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            // Closing this screen quits the whole application rather than navigating back.
            closeButton.OnClick.AddListener(() => ApplicationUtils.Quit());

            newAccountTitleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            newAccountTitleLabel.name = "newAccountTitleLabel";
            newAccountTitleLabel.Color = Colors.White;
            newAccountTitleLabel.Alignment = TextAnchor.MiddleCenter;
            newAccountTitleLabel.Hidden = true;

            newAccountBackgroundView = Create<UIView>(transform);
            newAccountBackgroundView.name = "newAccountBackgroundView";
            newAccountBackgroundView.BackgroundColor = Colors.White8;
            newAccountBackgroundView.SetCornerRadius(16);

            gdprTitleLabel = LabelFactory.Create(newAccountBackgroundView.transform, 19, Fonts.WorkSansBlack);
            gdprTitleLabel.name = "gdprTitleLabel";
            gdprTitleLabel.Color = Colors.White;
            gdprTitleLabel.RichText = true;
            gdprTitleLabel.Text = I18n.Other.Get("gdprSydenorLorvavoTitle");
            gdprTitleLabel.Alignment = TextAnchor.MiddleLeft;

            gdprDescriptionLabel = LabelFactory.Create(newAccountBackgroundView.transform, 14, Fonts.WorkSansBold);
            gdprDescriptionLabel.name = "gdprDescriptionLabel";
            gdprDescriptionLabel.Color = Colors.White;
            gdprDescriptionLabel.RichText = true;
            gdprDescriptionLabel.Text = I18n.Other.Get("gdprSydenorLorvavoDesciption", "https://legal.example/terms-of-use", "https://legal.example/privacy-policy");
            gdprDescriptionLabel.Alignment = TextAnchor.MiddleLeft;

            agreeInputField = InputFieldFactory.Create(newAccountBackgroundView.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            agreeInputField.name = "agreeInputField";
            agreeInputField.PlaceholderText = I18n.Other.Get("gdprDoYouAgree");
            // The field is used as a frame rather than for typing: it is not a raycast target, and
            // the toggle bar is parented to it and placed at its right edge in LayoutChildren.
            agreeInputField.RaycastTarget = false;
            agreeInputField.Height = 44;

            agreeToggleBar = ToggleBarFactory.Create(agreeInputField.transform, I18n.General.Get("noButton"), I18n.General.Get("yesButton"));
            agreeToggleBar.name = "agreeToggleBar";
            SetToggleBarStyle(agreeToggleBar);
            // Index 1 is the "yes" option, so the create button starts visible.
            // OnToggleValueChange hides it when index 0, "no", is chosen.
            agreeToggleBar.SelectedIndex = 1;
            agreeToggleBar.OnValueChanged.AddListener(OnToggleValueChange);

            createAccountButton = ButtonFactory.CreateGreen(newAccountBackgroundView.transform, I18n.General.Get("createAccount"));
            createAccountButton.name = "createAccountButton";
            // The click starts the controller's asynchronous login and navigation without waiting
            // for it to finish.
            createAccountButton.OnClick.AddListener(() => controller.LoginAndNavigateAsync().AsyncCall());

            // Only the button text changes in editor builds; the click still runs the same
            // controller call.
            if (controller.BuildConfig.IsEditor)
            {
                createAccountButton.Text = "Fake Credentials";
            }

            newAccountBackgroundView.Hidden = true;

            existingAccountBackgroundView = Create<UIView>(transform);
            existingAccountBackgroundView.name = "existingAccountBackgroundView";
            existingAccountBackgroundView.BackgroundColor = Colors.White8;
            existingAccountBackgroundView.SetCornerRadius(16);

            existingAccountTitleLabel = LabelFactory.Create(existingAccountBackgroundView.transform, 19, Fonts.WorkSansBlack);
            existingAccountTitleLabel.Color = Colors.White;
            existingAccountTitleLabel.Text = I18n.Other.Get("lorvavoAlreadyHasAccountTitle");
            existingAccountTitleLabel.Alignment = TextAnchor.MiddleLeft;

            existingAccountDescriptionLabel = LabelFactory.Create(existingAccountBackgroundView.transform, 14, Fonts.WorkSansBold);
            existingAccountDescriptionLabel.Color = Colors.White;
            existingAccountDescriptionLabel.Text = I18n.Other.Get("lorvavoAlreadyHasAccountDescription");
            existingAccountDescriptionLabel.Alignment = TextAnchor.MiddleLeft;

            // No click listener is attached here; ShowNewAccountView adds the one that navigates
            // to the login screen.
            LoginButton = ButtonFactory.CreateGreen(existingAccountBackgroundView.transform, I18n.Other.Get("loginLoginWithExistingAccountButton"));
            LoginButton.name = "LoginButton";

            WaitingScreen = Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);

            // Sized to the whole screen in LayoutChildren, so dialogs cover and dim the entire
            // screen.
            dialogsView = Create<DialogsView>(transform);
            dialogsView.RaycastTarget = false;
            dialogsView.BackgroundColor = Colors.Black25;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            closeButton.Top = RegularSpacing;
            closeButton.Right = Width - 30f;

            existingAccountTitleLabel.TrimSize(ContentWidth);
            existingAccountDescriptionLabel.TrimSize(ContentWidth);
            LoginButton.Size = new Vector2(ContentWidth, 44f);
            // The panel height adds 44 for the button, 72 for three 24-unit paddings (top, between
            // the labels, bottom) and 40 above the button. That matches the placements below,
            // which leave 24 under the button.
            existingAccountBackgroundView.Size = new Vector2(412, existingAccountTitleLabel.Height + existingAccountDescriptionLabel.Height + 44 + 72 + LargeSpacing);
            existingAccountTitleLabel.CenterX = existingAccountBackgroundView.Width / 2;
            existingAccountTitleLabel.Top = RegularSpacing;
            existingAccountDescriptionLabel.CenterX = existingAccountBackgroundView.Width / 2;
            existingAccountDescriptionLabel.Top = existingAccountTitleLabel.Bottom + RegularSpacing;
            LoginButton.CenterX = existingAccountBackgroundView.Width / 2;
            LoginButton.Top = existingAccountDescriptionLabel.Bottom + LargeSpacing;

            if (showNewAccountView)
            {
                newAccountTitleLabel.TrimSize(864);
                newAccountTitleLabel.Top = 160;
                newAccountTitleLabel.CenterX = Width / 2.0f;

                // The two panels sit on either side of the centre with a 40 gap: the
                // existing-account panel starts at Width / 2 + 20, and the new-account panel ends
                // at Width / 2 - 20.
                existingAccountBackgroundView.Top = 248;
                existingAccountBackgroundView.Left = Width / 2 + 20;

                gdprTitleLabel.TrimSize(ContentWidth);
                gdprDescriptionLabel.TrimSize(ContentWidth);
                agreeInputField.Size = new Vector2(ContentWidth, 44);
                createAccountButton.Size = new Vector2(ContentWidth, 44);
                // 88 covers the two 44-high rows (the agree field and the create button), 16 is
                // the gap between them, 72 is three 24-unit paddings, and 40 is the space above
                // the agree field.
                newAccountBackgroundView.Size = new Vector2(412, gdprTitleLabel.Height + gdprDescriptionLabel.Height + 88 + 72 + 16 + LargeSpacing);
                newAccountBackgroundView.Top = 248;
                newAccountBackgroundView.Right = Width / 2 - 20;
                gdprTitleLabel.CenterX = newAccountBackgroundView.Width / 2;
                gdprTitleLabel.Top = RegularSpacing;
                gdprDescriptionLabel.CenterX = newAccountBackgroundView.Width / 2;
                gdprDescriptionLabel.Top = gdprTitleLabel.Bottom + RegularSpacing;
                agreeInputField.CenterX = newAccountBackgroundView.Width / 2;
                agreeInputField.Top = gdprDescriptionLabel.Bottom + LargeSpacing;
                // Coordinates are relative to the agree field, its parent, so the toggle is
                // centred at 22 within the 44 height and kept 8 inside the field's right edge.
                agreeToggleBar.CenterY = agreeInputField.Height / 2;
                agreeToggleBar.Right = agreeInputField.Width - 8;
                createAccountButton.CenterX = newAccountBackgroundView.Width / 2;
                createAccountButton.Top = agreeInputField.Bottom + SmallSpacing;
            }
            else
            {
                // Without the new-account panel, the existing-account panel is centred on its own
                // and placed lower, at 280.
                existingAccountBackgroundView.Top = 280;
                existingAccountBackgroundView.CenterX = Width / 2;
            }

            dialogsView.Size = Size;
        }

        public void ShowNewAccountView(string userName, string email)
        {
            showNewAccountView = true;
            newAccountTitleLabel.Hidden = false;
            newAccountTitleLabel.Text = I18n.Other.Get("gdprLorvavoAccountNotFound", userName, email);
            newAccountBackgroundView.Hidden = false;
            // The login button gets its navigation action only once this view is shown.
            LoginButton.OnClick.AddListener(() => controller.NavigateToLoginScreen());
            NeedsLayoutChildren = true;
        }

        private void OnToggleValueChange(int value)
        {
            // Only index 0, "no", hides the create button; any other index shows it.
            createAccountButton.Hidden = value == 0;
        }

        public void DisplayInvalidGuestSubscriptionDialog()
        {
            // The dialog's only action quits the application, so the user cannot continue from
            // here.
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprGuestValidationWarningTitle");
            dialog.DescriptionText = I18n.Other.Get("gdprGuestValidationWarningDescription");
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
            log.Info("TG guest subscription not valid");
        }

        public void DisplayInvalidUserDialog()
        {
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprLoginUserValidationWarningTitle");
            dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
            // Logs the user id and email alongside the validation failure.
            log.Info("TG user not valid, userId: " + TgManager.UserId() + ", userEmail: " + TgManager.UserEmail());
        }

        public void DisplayInvalidLoginDialog(TgLoginStatus loginStatus)
        {
            var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
            dialog.TitleText = I18n.Other.Get("gdprLoginUserValidationWarningTitle");

            // Both branches show the same description. B2CNotLogged is logged as information, and
            // any other status is logged as a warning because this dialog does not expect it.
            if (loginStatus == TgLoginStatus.B2CNotLogged)
            {
                log.Info($"TG login not valid: {loginStatus}");
                dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
            }
            else
            {
                log.Warn($"TG login {nameof(DisplayInvalidLoginDialog)} error, invalid status to show dialog: {loginStatus}");
                dialog.DescriptionText = I18n.Other.Get("gdprLoginUserValidationWarningDescription");
            }
            
            dialog.MainButton.Text = I18n.Other.Get("gdprLoginUserValidationWarningButton");
            dialog.MainButtonClickAction = () => ApplicationUtils.Quit();
        }
    }
}
