/*
 * Portrait phone layout for the sign-up screen, with the controls inset 20 units from each side.
 * The fields, terms label and sign-up button stack downward from the logo. The login button is
 * placed through its own Layout call, and the existing-user label is placed relative to that
 * button.
 */
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
	public class SignupScreenMobile : SignupScreenBase
	{
		public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			SydenorLogoImage.Layout(.5f, 0, .5f, 0, 0, 32);
			SydenorLogoImage.Top = 46;

			// Width minus 40, centered on CenterX, leaves a 20-unit margin on each side; for
			// example, a 375-wide screen gives 335-wide fields.
			emailInput.Width = Width - 40;
			emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width);
			emailInput.CenterX = CenterX;
			emailInput.Top = SydenorLogoImage.Bottom + 64;

			passwordInput.Width = Width - 40;
			passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width);
			passwordInput.CenterX = CenterX;
			// Spacing follows the same rule as on desktop: the active error label's height,
			// otherwise 16.
			passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? emailInput.ErrorLabel.Height : 16);

			confirmPasswordInput.Width = Width - 40;
			confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width);
			confirmPasswordInput.CenterX = CenterX;
			confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? passwordInput.ErrorLabel.Height : 16);

			tosLabel.Width = Width - 40;
			tosLabel.CenterX = CenterX;
			tosLabel.Top = confirmPasswordInput.Bottom + (confirmPasswordInput.ErrorLabel.Active ? confirmPasswordInput.ErrorLabel.Height + 16 : 16);

			SignUpButton.Width = Width - 40;
			SignUpButton.CenterX = CenterX;
			SignUpButton.Top = tosLabel.Bottom + 16;

			LoginButton.Width = Width - 40;
			LoginButton.Layout(.5f, 1f, .5f, 1, 0, 0, 0, 16);

			alreadySydenorUserLabel.Width = Width;
			// This label is positioned by its bottom edge, 16 above the login button, so it moves
			// with the button rather than with the fields above.
			alreadySydenorUserLabel.Bottom = LoginButton.Top - 16;
		}
	}
}
