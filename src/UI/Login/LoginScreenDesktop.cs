/*
 * Adds directional focus navigation to the desktop login layout. A UINavigation component is added
 * in Initialize. UpdateNavigation rebuilds the whole node graph on Start, on enable, after a user
 * list reload and when the update-required dialog appears. While that dialog shows, only its main
 * button is navigable. Otherwise the language dropdown, saved-user tiles with their remove
 * buttons, the login form and the social buttons are linked into one grid. The iOS build starts
 * focus on the language dropdown.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Login
{
	public class LoginScreenDesktop : LoginScreenDesktopNoNavigation
	{
		protected UINavigation navigation;

		protected override void Initialize()
		{
			base.Initialize();
			navigation = AddComponent<UINavigation>();
		}

		protected override void Start()
		{
			base.Start();
			UpdateNavigation();
		}

		protected override void OnEnable()
		{
			UpdateNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			SydenorLogoImage.Top = 80f;
			// Sits higher than the 192 used by the no-navigation parent layout.
			UserList.Top = 160f;
		}

		protected override void OnUserReload()
		{
			base.OnUserReload();
			UpdateNavigation();
		}

		protected override void ShowUpdateRequired()
		{
			base.ShowUpdateRequired();
			UpdateNavigation();
		}

		protected override UserListViewBase CreateUserList()
		{
			return UIRect.Create<UserListViewDesktop>(base.transform, "UserList");
		}

		protected override LoginBoxViewBase CreateLoginBox()
		{
			return UIRect.Create<LoginBoxViewDesktop>(base.transform, "LoginBox");
		}

		protected void UpdateNavigation()
		{
			// Does nothing before Initialize has added the component or while navigation is
			// disabled.
			if (!(navigation == null) && navigation.enabled)
			{
				// The graph is rebuilt from scratch, so nodes for user pages that no longer exist
				// are dropped.
				navigation.Clear();
				if (dialogsView.IsDialogDisplayed<UpdateRequiredDialog>())
				{
					UpdateRequiredDialog dialog = dialogsView.GetDialog<UpdateRequiredDialog>();
					// With no main button nothing can take focus, so the current selection is
					// cleared and no default is set.
					if (dialog.MainButton == null)
					{
						navigation.Deselect();
						return;
					}
					navigation.Default = navigation.Add(dialog.MainButton.ButtonComponent);
					navigation.UpdateTopology();
				}
				else
				{
					GetNavigationNodes(LoginBox as LoginBoxViewDesktop, out var language, out var name, out var pwd, out var remember, out var login, out var signup, out var forget, out var userListNodes, out var removeNodes, out var firstUserNode, out var apple, out var fb);
					CreateNavigationConnectionUserList(removeNodes, language, userListNodes, name);
					// With no saved users, firstUserNode is null, and language links straight to
					// the name field in both directions.
					language.Down(firstUserNode ?? name).Right(firstUserNode ?? name);
					name.Down(pwd).Up(firstUserNode ?? language);
					pwd.Down(remember).Up(name);
					remember.Down(login).Up(pwd).Right(forget);
					// forget is null when the login box is not the desktop box, so this chain is
					// skipped.
					forget?.Down(login).Up(pwd).Left(remember);
					login.Down(signup).Up(remember);
					// The first social button is Apple when present, otherwise Facebook.
					signup.Up(login).Down(apple ?? fb).Right(apple ?? fb);
					apple?.Up(signup).Left(signup).Right(fb);
					fb?.Up(signup).Left(apple ?? signup);
					navigation.Default = ((!ScreenController.BuildConfig.IsIOs) ? name : language);
					navigation.UpdateTopology();
				}
			}
		}

		/// <summary>
		/// Registers every focusable control as a node. Optional controls (forgotten password,
		/// Apple, Facebook) come back null when missing, and callers use ?. or ?? on them.
		/// </summary>
		private void GetNavigationNodes(LoginBoxViewDesktop viewDesktop, out Node language, out Node name, out Node pwd, out Node remember, out Node login, out Node signup, out Node forget, out List<Node> userListNodes, out List<Node> removeNodes, out Node firstUserNode, out Node apple, out Node fb)
		{
			language = navigation.Add(LanguageDropdown.ButtonComponent);
			(name, pwd, remember, login, signup) = GetBaseLoginNodes();
			forget = ((viewDesktop != null) ? navigation.Add(viewDesktop.ForgottenPassword.ButtonComponent) : null);
			(userListNodes, removeNodes) = GetUserListNavigationNodes();
			firstUserNode = userListNodes.FirstOrDefault();
			apple = ((AppleButton != null) ? navigation.Add(AppleButton.ButtonComponent) : null);
			fb = ((FacebookButton != null) ? navigation.Add(FacebookButton.ButtonComponent) : null);
		}

		private (Node, Node, Node, Node, Node) GetBaseLoginNodes()
		{
			Node nameNode = navigation.Add(LoginBox.NameInput.InputFieldComponent);
			Node passwordNode = navigation.Add(LoginBox.PasswordInput.InputFieldComponent);
			Node rememberNode = navigation.Add(LoginBox.RememberCheckbox.ToggleComponent);
			Node loginNode = navigation.Add(LoginBox.LoginButton.ButtonComponent);
			Node signUpNode = navigation.Add(LoginBox.SignUpButton.ButtonComponent);
			return (nameNode, passwordNode, rememberNode, loginNode, signUpNode);
		}

		private (List<Node>, List<Node>) GetUserListNavigationNodes()
		{
			List<Node> userListNodes = new List<Node>();
			List<Node> removeNodes = new List<Node>();
			// Pages that are not UserListViewItem are skipped. Each kept item adds one node to
			// each list, so the two lists stay index-aligned.
			for (int i = 0; i < UserList.PageCount; i++)
			{
				if (UserList.GetPage(i) is UserListViewItem userListViewItem)
				{
					userListNodes.Add(navigation.Add(userListViewItem.ButtonComponent));
					removeNodes.Add(navigation.Add(userListViewItem.RemoveButton.ButtonComponent));
				}
			}
			return (userListNodes, removeNodes);
		}

		/// <summary>
		/// Builds two rows: remove buttons on top, user tiles below. For two users, remove[0] links
		/// left and up to language, right to remove[1] and down to user[0]. user[1] links left to
		/// user[0], right to nothing, down to name and up to remove[1].
		/// </summary>
		private static void CreateNavigationConnectionUserList(List<Node> removeNodes, Node language, List<Node> userListNodes, Node name)
		{
			for (int i = 0; i < removeNodes.Count; i++)
			{
				removeNodes[i].Left((i > 0) ? removeNodes[i - 1] : language).Right((i < removeNodes.Count - 1) ? removeNodes[i + 1] : null).Down(userListNodes[i])
					.Up(language);
				userListNodes[i].Left((i > 0) ? userListNodes[i - 1] : language).Right((i < userListNodes.Count - 1) ? userListNodes[i + 1] : null).Down(name)
					.Up(removeNodes[i]);
			}
		}
	}
}
