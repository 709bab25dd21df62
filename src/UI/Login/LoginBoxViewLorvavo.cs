/*
 * Minimal login box with only the two inputs and a login button. Enter in the name field moves
 * focus to the password field, and Enter there submits the form.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Login
{ 
    public class LoginBoxViewLorvavo : LoginBoxViewBase
    {
        protected override void InitElements()
        {
            InitCredentialInputs();
            InitLoginButton();
        }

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

        protected override void VerticalPosition()
        {
            NameInput.Top = 0;
            PasswordInput.Top = NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            // With no remember row, the button sits 32 below the password input, or 44 below it
            // when the password's error label has text.
            LoginButton.Top = PasswordInput.Bottom + 32 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            Height = LoginButton.Bottom;
        }

        protected override void DoLogin()
        {
            // The remember flag is always true because this layout has no switch.
            LoginButtonClicked?.Invoke(NameInput.Text.Trim(), PasswordInput.Text, true);
        }
    }
}
