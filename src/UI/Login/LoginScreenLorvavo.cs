/*
 * Shows the email login screen: a close button, a login box and a waiting indicator over the base
 * sign-up screen. Awake attaches a LoginScreenController. Initialize wires the controller's email
 * start and failure callbacks to re-run the box's validation. A login-button click goes through
 * the base DoLoginWith, which drops the request while another login runs or an update is required.
 * Otherwise it shows the waiting screen around the controller's LoginWithEmail call.
 */
using System;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.SignUp;
using PeldaRia.UI;
using Sydenor.Backend.User;
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI.Util;

namespace Sydenor.UI.Login
{
    public class LoginScreenLorvavo : BaseSignUpScreen
    {
        private LoginScreenController screenController;
        private UIButton closeButton;
        private LoginBoxViewBase loginBox;

        protected override void Awake()
        {
            base.Awake();

            // Initialize assigns callbacks on this controller, so it has to exist before
            // Initialize runs.
            screenController = AddComponent<LoginScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Both the start and the failure of an email login re-validate with the controller's
            // validator, so field errors are refreshed on each attempt. The lambdas read loginBox
            // when they run, not when they are assigned, so the later assignment below is seen.
            screenController.LoginWithEmailStarted = () =>
            {
                loginBox.OnValidation(screenController.LoginInputValidator);
            };

            screenController.LoginWithEmailFailed = () =>
            {
                loginBox.OnValidation(screenController.LoginInputValidator);
            };

            // The close button is a 48x48 round button with a 25x25 icon on a clear background,
            // and a click calls Close.
            closeButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            closeButton.name = "closeButton";
            closeButton.Size = new Vector2(48, 48);
            closeButton.Image.Size = new Vector2(25, 25);
            closeButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            closeButton.BackgroundColor = Colors.Clear;
            closeButton.OnClick.AddListener(Close);

            loginBox = CreateLoginBox();
            // The box reports username, password and the remember-me flag through this callback.
            // Width 335 is then centered in LayoutChildren.
            loginBox.LoginButtonClicked = OnLoginButtonClicked;
            loginBox.Width = 335;

            // WaitingScreen is the base field that ShowWaitingScreen and HideWaitingScreen use
            // during DoLoginWith. It must be set here before any login can start.
            WaitingScreen = UIRect.Create<UIWaitingIndicatorView>(transform, "WaitingScreen");
            WaitingScreen.SetTarget(this);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            closeButton.Layout(1, 0, 1, 0, 0, 24, 30, 0);
            loginBox.Top = 288;
            // The box sits 288 units from the top, centered horizontally on the screen's width.
            loginBox.CenterX = Width / 2;
        }

        private LoginBoxViewBase CreateLoginBox()
        {
            return UIRect.Create<LoginBoxViewLorvavo>(transform, "loginBox");
        }

        /// <summary>
        /// The credentials are captured in a lambda, so DoLoginWith decides whether LoginWithEmail
        /// runs at all. Nothing runs while an update is required or another login is active.
        /// </summary>
        private async void OnLoginButtonClicked(string username, string password, bool rememberMe)
        {
            await DoLoginWith(() => screenController.LoginWithEmail(username, password, rememberMe));
        }
    }
}
