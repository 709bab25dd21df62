/*
 * Desktop login box that adds a text-style forgotten-password button beside the remember row, plus
 * Enter-key navigation. Enter in the name field moves focus to the password field, and Enter in
 * the password field submits the form.
 */
using UnityEngine.EventSystems;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login
{
    public class LoginBoxViewDesktop : LoginBoxViewBase
    {
        public UIButton ForgottenPassword;

        protected override void InitElements()
        {
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitForgottenPasswordButton();
            InitSignUp();
        }

        /// <summary>
        /// The handlers act only when the event reports the field as focused. The null-conditional
        /// skips the focus move when no EventSystem is active.
        /// </summary>
        protected override void InitCredentialInputs()
        {
            base.InitCredentialInputs();

            NameInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused)
                {
                    EventSystem.current?.SetSelectedGameObject(PasswordInput.gameObject);
                }
            });

            PasswordInput.OnEnterPressed.AddListener(focused =>
            {
                if (focused)
                {
                    DoLogin();
                }
            });
        }

        protected void InitForgottenPasswordButton()
        {
            ForgottenPassword = ButtonFactory.Create(transform, I18n.Other.Get("loginForgottenPasswordButton"),
                style: ButtonStyle.Plain);
            ForgottenPassword.BackgroundColor = Colors.Clear;
            ForgottenPassword.Label.Color = Colors.White;
            ForgottenPassword.Label.FontSize = 14;
            ForgottenPassword.Height = 24;
            // Half of the 24 height gives a radius of 12 on every corner, which makes a pill
            // shape.
            ForgottenPassword.CornerRadius = Vector4.one * ForgottenPassword.Height * 0.5f;
            ForgottenPassword.Space = 9;
            ForgottenPassword.OnClick.AddListener(() => ForgottenPasswordButtonClicked?.Invoke());
        }

        protected override void VerticalPosition()
        {
            NameInput.Top = 0;
            PasswordInput.Top = NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            RememberCheckbox.Top = PasswordInput.Bottom + 32 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            RememberLabel.Top = RememberCheckbox.Top;
            LoginButton.Top = RememberCheckbox.Bottom + 32;
            // The button shares the remember row's vertical center, and its right edge lines up
            // with the right edge of the inputs.
            ForgottenPassword.CenterY = RememberLabel.CenterY;
            ForgottenPassword.Right = NameInput.Right;
            AreYouNewLabel.Top = LoginButton.Bottom + 80;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;
            Height = SignUpButton.Bottom;
        }

        protected override void UpdateInnerWidth()
        {
            base.UpdateInnerWidth();

            // Runs after the base class sets the other widths. The button is only as wide as its
            // trimmed label, and VerticalPosition's right alignment relies on that width.
            ForgottenPassword.Width = ForgottenPassword.Label.GetTrimmedSize().x;
        }
    }
}
