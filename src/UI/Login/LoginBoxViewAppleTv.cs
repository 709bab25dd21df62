/*
 * Login box layout for Apple TV with credential inputs, the remember switch and the login and
 * sign-up buttons, but no forgotten-password button and no Enter-key handling.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
    public class LoginBoxViewAppleTv : LoginBoxViewBase
    {
        protected override void InitElements()
        {
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitSignUp();
        }

        protected override void VerticalPosition()
        {
            NameInput.Top = 0;
            // Gaps grow when an error label has text: 16 becomes 26 below the name input, and 32
            // becomes 44 below the password input.
            PasswordInput.Top =  NameInput.Bottom + 16 + (string.IsNullOrEmpty(NameInput.ErrorLabel.Text) ? 0 : 10);
            RememberCheckbox.Top = PasswordInput.Bottom + 32 + (string.IsNullOrEmpty(PasswordInput.ErrorLabel.Text) ? 0 : 12);
            RememberLabel.Top = RememberCheckbox.Top;
            LoginButton.Top = RememberCheckbox.Bottom + 32;
            AreYouNewLabel.Top = LoginButton.Bottom + 80;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;
            Height = SignUpButton.Bottom;
        }
    }
}
