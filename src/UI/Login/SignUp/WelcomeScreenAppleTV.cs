/*
 * Apple TV welcome screen that reuses WelcomeScreenDesktop unchanged.
 */
namespace Sydenor.UI.Login.SignUp
{
	public class WelcomeScreenAppleTV : WelcomeScreenDesktop
	{
	}
}
