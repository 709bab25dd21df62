/*
 * Declares the Apple TV edit-profile screen, which adds nothing and behaves exactly as
 * EditUserProfileScreenDesktop.
 */
namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenAppleTV : EditUserProfileScreenDesktop
    {
    }
}
