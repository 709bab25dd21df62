/*
 * Desktop login layout without focus navigation: the logo is at 80, the user list at 192, and it
 * creates the desktop user list and login box.
 */
using Sydenor.UI.Login.User;
using PeldaRia.UI;

namespace Sydenor.UI.Login
{
	public class LoginScreenDesktopNoNavigation : LoginScreenBase
	{
		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			SydenorLogoImage.Top = 80f;
			UserList.Top = 192f;
		}

		protected override UserListViewBase CreateUserList()
		{
			return UIRect.Create<UserListViewDesktop>(base.transform, "UserList");
		}

		protected override LoginBoxViewBase CreateLoginBox()
		{
			return UIRect.Create<LoginBoxViewDesktop>(base.transform, "LoginBox");
		}
	}
}
