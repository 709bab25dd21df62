/*
 * Desktop layout for the sign-up screen. Every control is centered horizontally and stacked below
 * the logo. Inputs and buttons use a fixed width of 335, and the labels span the screen width or
 * nearly all of it.
 */
namespace Sydenor.UI.Login.SignUp
{
	public class SignupScreenDesktopNoNavigation : SignupScreenBase
	{
		private const int InputWidth = 335;

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			SydenorLogoImage.Layout(.5f, 0, .5f, 0, 0, 80);

			emailInput.Width = InputWidth;
			emailInput.SetErrorLabelTrimWidthLayout(emailInput.Width);
			emailInput.CenterX = CenterX;
			emailInput.Top = SydenorLogoImage.Bottom + 64;

			passwordInput.Width = InputWidth;
			passwordInput.SetErrorLabelTrimWidthLayout(passwordInput.Width);
			passwordInput.CenterX = CenterX;
			// The gap below a field is the error label's height when that label is active, and 16
			// otherwise. For example, an email bottom at 200 with a 24-high active error label
			// puts the password top at 224; without the error it is at 216.
			passwordInput.Top = emailInput.Bottom + (emailInput.ErrorLabel.Active ? emailInput.ErrorLabel.Height : 16);

			confirmPasswordInput.Width = InputWidth;
			confirmPasswordInput.SetErrorLabelTrimWidthLayout(confirmPasswordInput.Width);
			confirmPasswordInput.CenterX = CenterX;
			confirmPasswordInput.Top = passwordInput.Bottom + (passwordInput.ErrorLabel.Active ? passwordInput.ErrorLabel.Height : 16);

			tosLabel.Width = Width - 40;
			tosLabel.CenterX = CenterX;
			// Unlike the gaps between fields, the terms label adds 16 on top of an active error
			// label's height.
			tosLabel.Top = confirmPasswordInput.Bottom + (confirmPasswordInput.ErrorLabel.Active ? confirmPasswordInput.ErrorLabel.Height + 16 : 16);

			SignUpButton.Width = InputWidth;
			SignUpButton.CenterX = CenterX;
			SignUpButton.Top = tosLabel.Bottom + 16;

			alreadySydenorUserLabel.Width = Width;
			alreadySydenorUserLabel.CenterX = CenterX;
			alreadySydenorUserLabel.Top = SignUpButton.Bottom + 64;

			LoginButton.Width = InputWidth;
			LoginButton.CenterX = CenterX;
			LoginButton.Top = alreadySydenorUserLabel.Bottom + 16;
		}

		private float GetTopInset()
		{
			// This returns half of the height left after subtracting the controls' combined
			// heights plus 80. For example, a 700-high screen with 300 of content gives 200.
			float height = emailInput.Height + 80 + passwordInput.Height + confirmPasswordInput.Height + alreadySydenorUserLabel.Height + LoginButton.Height + tosLabel.Height + SignUpButton.Height;
			return (Height - height) / 2;
		}
	}
}
