/*
 * Apple TV sign-up screen that reuses the desktop screen, navigation included, unchanged.
 */
namespace Sydenor.UI.Login.SignUp
{
	public class SignupScreenAppleTV : SignupScreenDesktop
	{
	}
}
