/*
 * Desktop sign-up screen that adds a UINavigation component and, at Start, links the fields and
 * buttons into a vertical focus order.
 */
using Sydenor.UI.Common.Navigation;

namespace Sydenor.UI.Login.SignUp
{
	public class SignupScreenDesktop : SignupScreenDesktopNoNavigation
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

		private void UpdateNavigation()
		{
			// When the navigation component is disabled, the graph is left unbuilt.
			if (!navigation.enabled)
			{
				return;
			}
			navigation.Clear();
			Node emailNode = navigation.Add(emailInput.InputFieldComponent);
			Node passwordNode = navigation.Add(passwordInput.InputFieldComponent);
			Node confirmPasswordNode = navigation.Add(confirmPasswordInput.InputFieldComponent);
			Node signupNode = navigation.Add(SignUpButton.ButtonComponent);
			Node loginNode = navigation.Add(LoginButton.ButtonComponent);
			var fillButton = GetFillButton();
			Node fillDebugDataNode = null;
			if (fillButton != null)
			{
				fillDebugDataNode = navigation.Add(fillButton.ButtonComponent);
			}
			// The focus order runs email, password, confirm password, sign up, login from top to
			// bottom. The debug fill button, when present, sits above and to the left of email,
			// and moving down or right from it returns to email. Focus starts on email.
			fillDebugDataNode?.Down(emailNode).Right(emailNode);
			emailNode.Down(passwordNode).Up(fillDebugDataNode).Left(fillDebugDataNode);
			passwordNode.Up(emailNode).Down(confirmPasswordNode);
			confirmPasswordNode.Up(passwordNode).Down(signupNode);
			signupNode.Down(loginNode).Up(confirmPasswordNode);
			loginNode.Up(signupNode);
			navigation.Default = emailNode;
			navigation.UpdateTopology();
		}
	}
}
