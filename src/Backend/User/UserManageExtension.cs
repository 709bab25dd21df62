/*
 * Bundles the manager's current user and remote settings into a LoggedUserInfo.
 */
using Sydenor.Backend.Login;

namespace Sydenor.Backend.User
{
    public static class UserManageExtension
    {
        public static LoggedUserInfo LoggedUserInfo(this IUserManager userManager)
        {
            return new LoggedUserInfo(userManager.GetUser(), userManager.GetRemoteSettings());
        }
    }
}
