/*
 * Builds and lays out a login screen made of a row of saved users, a credential box, a version
 * label, optional Apple and Facebook sign-in buttons with a caption, and a language dropdown.
 * Awake attaches the LoginScreenController, and Initialize then wires it into the children's
 * callbacks, so Awake must run first. Subclasses supply the concrete login box and user list
 * through the two abstract factory methods. Every login path (choosing a saved user, submitting
 * credentials, or pressing a social button) passes a controller call to DoLoginWith. Changes to
 * the user list request a new layout, so the list width follows its page count.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using Sydenor.Backend.Login.AuthProvider;
using PeldaRia.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.User;
using Sydenor.Backend.Settings;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Login
{
    using SignUp;

    public abstract class LoginScreenBase : BaseSignUpScreen
    {
        /// <summary>
        /// Maximum visible user count in the user list.
        /// </summary>
        public const int MaxUsersOnScreen = 5;

        protected LoginScreenController ScreenController;
        protected UserListViewBase UserList;
        protected UILabel VersionLabel;
        protected LoginBoxViewBase LoginBox;
        protected UILabel SocialsLabel;
        protected UIButton AppleButton;
        protected UIButton FacebookButton;

        /// <summary>
        /// Distances of the social button row from the screen's right and bottom edges, read by
        /// LayoutChildren.
        /// </summary>
        protected float SocialsRightInset = 32f;
        protected float SocialsBottomInset = 32f;
        protected UIDropdown LanguageDropdown;

        protected abstract LoginBoxViewBase CreateLoginBox();
        protected abstract UserListViewBase CreateUserList();

        protected override void Awake()
        {
            base.Awake();

            ScreenController = this.AddComponent<LoginScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both the start and the failure of an email login rerun the box's validation display
            // against the controller's validator. The lambdas read LoginBox only when invoked, so
            // assigning them before the box is created works.
            ScreenController.LoginWithEmailStarted = () => LoginBox.OnValidation(ScreenController.LoginInputValidator);
            ScreenController.LoginWithEmailFailed = () => LoginBox.OnValidation(ScreenController.LoginInputValidator);

            UserList = CreateUserList();
            UserList.UserSelected = OnUserSelected;
            UserList.UserRemoved = OnUserRemoved;
            UserList.Height = 126f;
            UserList.PageInsets = new Insets(2f, 0f, 2f, 0f);

            LoginBox = CreateLoginBox();
            InitLoginBox();

            VersionLabel = Factories.LabelFactory.Create(this.transform, "v" + AppConfig.Version, 14, FontTypeFace.Proportional);
            VersionLabel.name = "VersionLabel";
            VersionLabel.Alignment = TextAnchor.UpperRight;
            VersionLabel.Font = Fonts.WorkSansBlack;
            VersionLabel.Width = 150f;

            SocialsLabel = Sydenor.UI.Factories.LabelFactory.Create(this.transform, 14, FontTypeFace.Proportional);
            SocialsLabel.name = "SocialsLabel";
            SocialsLabel.Text = I18n.Other.Get("loginJoinWith");
            SocialsLabel.Size = new Vector2(300f, 20f);
            SocialsLabel.Alignment = TextAnchor.MiddleRight;

            if (AuthProviderFactory.IsAppleLoginSupported)
            {
                AppleButton = Sydenor.UI.Factories.ButtonFactory.CreateSocials(this.transform, Colors.White, Colors.Black, Colors.Black, Colors.White, 1, Resources.Load<Sprite>("Images/Icons/icon-apple"), new Vector2(13f, 13f));
                AppleButton.name = "AppleButton";
                // The remember flag is read from the checkbox at click time, so it reflects the
                // user's latest choice rather than its state during setup.
                AppleButton.OnClick.AddListener(()=> OnAppleButtonClick(LoginBox.RememberCheckbox.IsOn));
            }

            if (AuthProviderFactory.IsFacebookAuthSupported)
            {
                FacebookButton = Sydenor.UI.Factories.ButtonFactory.CreateSocials(this.transform, Colors.White, Colors.Facebook, Colors.Facebook, Colors.White, 1, Resources.Load<Sprite>("Images/Icons/icon-facebook"), new Vector2(6f, 12f));
                FacebookButton.name = "FacebookButton";
                FacebookButton.OnClick.AddListener(()=> OnFacebookButtonClick(LoginBox.RememberCheckbox.IsOn));
            }

            LanguageDropdown = Sydenor.UI.Factories.DropdownFactory.Create(RectTransform, "LanguageDropdown", ButtonSize.Plain);
            LanguageDropdown.SetItems(I18n.Instance.SupportedLangLongs);
            // IndexOf yields -1 when the current language is not in the supported list.
            LanguageDropdown.SelectedIndex = System.Array.IndexOf(I18n.Instance.SupportedLangLongs, I18n.Instance.LangLong);
            LanguageDropdown.SetScale(0.73f);
            LanguageDropdown.BorderColor = Colors.White;
            LanguageDropdown.BorderWidth = 1f;
            LanguageDropdown.OnValueChanged.AddListener(ScreenController.LanguageChanged);


            // The caption only makes sense next to at least one social button, so it is hidden
            // when neither provider is supported.
            if (AppleButton == null && FacebookButton == null)
            {
                SocialsLabel.Hidden = true;
            }

            WaitingScreen = UIRect.Create<UIWaitingIndicatorView>(this.transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);
        }

        public void ReloadUserList()
        {
            UserList.ReloadUsers();
            OnUserReload();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            VersionLabel.Layout(1f, 0f, 1f, 0f, 0f, 30f, 29f, 0f);

            LanguageDropdown.Position = new Vector2(40f, 40f);

            // Caps the visible pages at MaxUsersOnScreen. For example, 8 saved users give 5
            // visible pages and 3 saved users give 3.
            UserList.VisiblePageCount = Mathf.Min(MaxUsersOnScreen, UserList.PageCount);

            float userWidth = 68f + UserList.PageInsets.leftRight;
            // Each user takes 68 units plus its horizontal page insets. The list is as wide as the
            // visible pages need, but never wider than the screen.
            UserList.Width = Mathf.Min(Width, UserList.VisiblePageCount * userWidth);
            UserList.Height = 110;
            UserList.Layout(0.5f, 0f, 0.5f, 0f, 0, 192, 0, 0);

            LoginBox.Top = 288f;
            LoginBox.CenterX = Width / 2f;

            // Buttons are placed from right to left. Facebook sits at the right inset and Apple 16
            // units to its left. curRight then marks where the caption's right edge should go.
            float curRight = Width - SocialsRightInset;

            if (FacebookButton != null)
            {
                FacebookButton.Right = curRight;
                FacebookButton.Bottom = Height - SocialsBottomInset;
                curRight = FacebookButton.Left - 16f;
            }
            if (AppleButton != null)
            {
                AppleButton.Right = curRight;
                AppleButton.Bottom = Height - SocialsBottomInset;
                curRight = AppleButton.Left - 16f;
            }

            if (FacebookButton != null || AppleButton != null)
            {
                // Vertically aligns the caption with whichever button exists, preferring Facebook.
                SocialsLabel.CenterY = FacebookButton != null
                    ? FacebookButton.CenterY
                    : AppleButton.CenterY;
                SocialsLabel.Right = curRight;
            }
            else
            {
                // With no buttons, the caption is also moved to the inactive position, besides
                // being hidden in Initialize.
                SocialsLabel.Position = UIRect.InactivePosition;
            }
        }

        /// <summary>
        /// The removed id is not used here. The screen only requests a relayout so the list width
        /// shrinks with the page count.
        /// </summary>
        protected virtual void OnUserRemoved(int userId)
        {
            OnUserReload();
        }

        protected virtual void OnUserReload()
        {
            // Defers the recalculation to the next layout pass instead of laying out immediately.
            NeedsLayoutChildren = true;
        }

        private void InitLoginBox()
        {
            LoginBox.LoginButtonClicked = OnLoginButtonClicked;
            LoginBox.ForgottenPasswordButtonClicked = ScreenController.ForgottenPassword;
            LoginBox.SignUpButtonClicked = ScreenController.ShowSignUp;
            // Ties the box's buttons to this screen and the controller. ScreenController must
            // already exist, which Awake ensures.
            LoginBox.Width = 335f;
        }

        private async void OnUserSelected(int userId)
        {
            // Like the other login handlers, passes the controller call to DoLoginWith as a
            // deferred lambda rather than calling it directly.
            await DoLoginWith(() => ScreenController.LoginWithId(userId));
        }

        private async void OnLoginButtonClicked(string username, string password, bool rememberMe)
        {
            await DoLoginWith(() => ScreenController.LoginWithEmail(username, password, rememberMe));
        }

        private async void OnAppleButtonClick(bool rememberMe)
        {
            await DoLoginWith(() =>
                ScreenController.SignInWithApple(rememberMe)
            );
        }

        private async void OnFacebookButtonClick(bool rememberMe)
        {
            await DoLoginWith(() =>
                ScreenController.SingInWithFacebook(rememberMe)
            );
        }
    }
}
