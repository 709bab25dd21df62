/*
 * Phone version of the desktop box that stacks every control again. Gaps use the real error label
 * heights instead of fixed offsets, and the forgotten-password button wraps to a new line when the
 * remember row is too narrow.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Login
{
    public class LoginBoxViewMobile : LoginBoxViewDesktop
    {
        protected override void VerticalPosition()
        {
            base.VerticalPosition();

            NameInput.Top = 0;
            NameInput.SetErrorLabelTrimWidthLayout(NameInput.Width, 16);
            PasswordInput.Top = NameInput.Bottom + 16 + (NameInput.ErrorLabel.Active ? NameInput.ErrorLabel.Height : 0);
            PasswordInput.SetErrorLabelTrimWidthLayout(PasswordInput.Width, 16);
            RememberCheckbox.Top = PasswordInput.Bottom + 16 + (PasswordInput.ErrorLabel.Active ? PasswordInput.ErrorLabel.Height : 0);
            RememberLabel.CenterY = RememberCheckbox.CenterY;


            // The button wraps when the label plus the button are wider than the input width minus
            // the switch width minus 15. For example, with a 320-wide input, a 42-wide switch, a
            // 120 label and a 150 button, 270 is more than 263, so the button moves below the
            // label.
            if (RememberLabel.Width + ForgottenPassword.Width > PasswordInput.Width - RememberCheckbox.Width - 15)
            {
                ForgottenPassword.Top = RememberLabel.Bottom;
            }
            else
            {
                ForgottenPassword.CenterY = RememberCheckbox.CenterY;
            }
            // Position login button below ForgottenPassword
            LoginButton.Top = ForgottenPassword.Bottom + 16;
            AreYouNewLabel.Top = LoginButton.Bottom + 48;
            SignUpButton.Top = AreYouNewLabel.Bottom + 16;
            Height = ForgottenPassword.Bottom;
        }

        protected override void UpdateInnerWidth()
        {
            base.UpdateInnerWidth();

            ForgottenPassword.Width = ForgottenPassword.Label.GetTrimmedSize().x;
        }
    }
}
