/*
 * Declares the desktop user list, which adds nothing to UserListViewBase and uses its behaviour
 * unchanged.
 */
namespace Sydenor.UI.Login.User
{
    public class UserListViewDesktop : UserListViewBase
    {
    }
}
