/*
 * Portrait phone login layout. It shrinks the user list to 80 high and pins the version label and
 * language dropdown to the corners. The login box is centred 20 in from each side, with the social
 * label left-aligned and trimmed to fit beside the social buttons.
 */
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login
{
	public class LoginScreenMobile : LoginScreenBase
	{
		public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

		protected override void Initialize()
		{
			base.Initialize();
			SocialsRightInset = 20f;
			SocialsBottomInset = 20f;
			UserList.Height = 80f;
			SocialsLabel.Alignment = TextAnchor.MiddleLeft;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			VersionLabel.Layout(1f, 0f, 1f, 0f, 0f, 10f, 10f, 0f);
			LanguageDropdown.Position = new Vector2(10f, 10f);
			SydenorLogoImage.Top = 46f;
			UserList.Top = 96f;
			LoginBox.Top = 208f;
			LoginBox.Width = base.Width - 40f;
			LoginBox.CenterX = base.Width / 2f;
			SocialsLabel.Left = 20f;
			// Reserves room for both social buttons plus 32 when Apple is shown, otherwise
			// Facebook plus 16. For example, a width of 400 gives a box of 360, and buttons of 40
			// each leave a 248 label.
			if ((bool)AppleButton)
			{
				SocialsLabel.TrimSize(LoginBox.Width - FacebookButton.Width - AppleButton.Width - 32f);
			}
			else
			{
				SocialsLabel.TrimSize(LoginBox.Width - FacebookButton.Width - 16f);
			}
			// Keeps the label vertically centred on the Facebook button.
			SocialsLabel.CenterY = FacebookButton.CenterY;
		}

		protected override UserListViewBase CreateUserList()
		{
			return UIRect.Create<UserListViewMobile>(base.transform, "UserList");
		}

		protected override LoginBoxViewBase CreateLoginBox()
		{
			return UIRect.Create<LoginBoxViewMobile>(base.transform, "LoginBox");
		}
	}
}
