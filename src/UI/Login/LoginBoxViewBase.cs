/*
 * Abstract login form view: subclasses choose which controls exist in InitElements and stack them
 * in VerticalPosition, while this class builds the shared controls and sets widths. Initialize
 * creates the controls once. Each LayoutChildren pass runs UpdateInnerWidth before
 * VerticalPosition, because the stacking reads Bottom values that depend on the heights set there.
 * User actions leave only through the three public Action fields, and validation errors come back
 * through OnValidation.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Login 
{
    public abstract class LoginBoxViewBase: UIView
    {
        protected const int InputHeight = 48;

        /// <summary>
        /// Invoked with the trimmed name, the password as typed and the remember switch state.
        /// </summary>
        public Action<string, string, bool> LoginButtonClicked;
        /// <summary>
        /// Raised only by subclasses that create a forgotten-password button.
        /// </summary>
        public Action ForgottenPasswordButtonClicked;
        public Action SignUpButtonClicked;
        public UIErrorHighlightedInputField NameInput;
        public UIErrorHighlightedInputField PasswordInput;
        public UISwitch RememberCheckbox;
        public UILabel RememberLabel;
        public UIButton LoginButton;
        public UILabel AreYouNewLabel;
        public UIButtonWithBorder SignUpButton;

        protected abstract void InitElements();
        protected abstract void VerticalPosition();

        protected override void Initialize()
        {
            base.Initialize();
            InitElements();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            UpdateInnerWidth();
            VerticalPosition();
        }

        protected virtual void InitCredentialInputs()
        {
            NameInput = InputFieldFactory.CreateErrorHighlighted(
                transform,
                alignment: TextAnchor.MiddleLeft,
                size: InputFieldSize.Plain);
            NameInput.name = "NameInput";
            // Each edit runs VerticalPosition again, so the stacking follows the current error
            // labels without waiting for a full layout pass.
            NameInput.OnValueChanged.AddListener((_) => VerticalPosition());
            NameInput.PlaceholderText = I18n.Other.Get("signupEmailPlaceholder");

            PasswordInput = InputFieldFactory.CreateErrorHighlighted(
                transform,
                alignment: TextAnchor.MiddleLeft,
                size: InputFieldSize.Plain);
            PasswordInput.name = "PasswordInput";
            PasswordInput.OnValueChanged.AddListener((_) => VerticalPosition());
            PasswordInput.PlaceholderText = I18n.Other.Get("loginPasswordField");
            PasswordInput.ContentType = TMPro.TMP_InputField.ContentType.Password;
        }

        protected void InitRememberCheckbox()
        {
            RememberCheckbox = ToggleFactory.CreateSwitch(transform, "RememberCheckbox");
            // This starting position is replaced on layout, because UpdateInnerWidth sets Left and
            // VerticalPosition sets Top.
            RememberCheckbox.Position = new Vector2(100, 100);
            RememberCheckbox.Size = new Vector2(42, 24);
            RememberCheckbox.SetCornerRadius(12);
            RememberCheckbox.Handle.Size = new Vector2(20, 20);
            // The switch starts on, so the remember flag is true unless the user turns it off.
            RememberCheckbox.IsOn = true;

            RememberLabel = LabelFactory.Create(transform, I18n.Other.Get("loginRememberMeCheckbox"), 16);
            RememberLabel.name = "RememberLabel";
            RememberLabel.FontSize = 14;
            // The label height matches the 24-high switch, so the two line up when given the same
            // Top.
            RememberLabel.Height = RememberCheckbox.Height;
            RememberLabel.TrimSize();
            RememberLabel.Alignment = TextAnchor.MiddleLeft;
        }

        protected void InitLoginButton()
        {
            LoginButton = ButtonFactory.CreateGreen(
                transform,
                I18n.Other.Get("loginLoginButton").ToUpper(),
                style: ButtonStyle.Plain);
            LoginButton.name = "LoginButton";
            LoginButton.OnClick.AddListener(DoLogin);
        }

        protected void InitSignUp()
        {
            AreYouNewLabel = LabelFactory.Create(transform, 14);
            AreYouNewLabel.name = "AreYouNewLabel";
            AreYouNewLabel.Text = I18n.Other.Get("loginNewToSydenor");
            AreYouNewLabel.Height = 20;
            SignUpButton = ButtonFactory.CreateWithBorder(
                transform,
                I18n.Other.Get("loginSignUpButton").ToUpper(),
                Colors.Black50,
                Colors.White,
                Colors.White,
                2,
                size: ButtonSize.Plain,
                style: ButtonStyle.Plain);
            SignUpButton.name = "SignUpButton";
            SignUpButton.Height = InputHeight;
            SignUpButton.OnClick.AddListener(() => SignUpButtonClicked?.Invoke());
        }

        /// <summary>
        /// NameInput, PasswordInput and LoginButton are sized without checks, so every subclass
        /// must create them. The sign-up controls and the remember pair are null-checked because a
        /// subclass may leave them out.
        /// </summary>
        protected virtual void UpdateInnerWidth()
        {
            NameInput.Width = Width;
            NameInput.Height = InputHeight;
            NameInput.Left = 0;
            PasswordInput.Width = Width;
            PasswordInput.Height = InputHeight;
            PasswordInput.Left = 0;
            LoginButton.Width = Width;
            LoginButton.Height = InputHeight;
            LoginButton.Left = 0;

            if (AreYouNewLabel != null)
            {
                AreYouNewLabel.Width = Width;
                AreYouNewLabel.Left = 0;
            }

            if (SignUpButton != null)
            {
                SignUpButton.Width = Width;
                SignUpButton.Left = 0;
            }

            if (RememberCheckbox != null && RememberLabel != null)
            {
                RememberCheckbox.Left = 0;
                // The label sits 8 units to the right of the switch, which is 42 wide.
                RememberLabel.Left = RememberCheckbox.Right + 8;
            }
        }

        /// <summary>
        /// A null message clears a field's error, and a non-null one turns the error on with that
        /// text. LayoutChildren then stacks the controls again, since error labels change the gaps.
        /// </summary>
        public void OnValidation(InputValidator validator)
        {
            var errorMessage = validator.GetErrorMessage("username");
            NameInput.SetError(errorMessage != null, errorMessage);
            errorMessage = validator.GetErrorMessage("password");
            PasswordInput.SetError(errorMessage != null, errorMessage);

            LayoutChildren();
        }

        protected virtual void DoLogin()
        {
            // Only the name is trimmed; the password is passed exactly as typed.
            LoginButtonClicked?.Invoke(NameInput.Text.Trim(), PasswordInput.Text, RememberCheckbox.IsOn);
        }
    }
}
