/*
 * Manages the signed-in user. It can log in the last user, a user by id, by password, through
 * Apple or Facebook, or with an existing OAuth2Token, and it handles sign-up, logout, remembered
 * users and email checks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Login.AuthProvider.Apple;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login
{
    public interface ILoginManager
    {
        bool IsLogged { get; }
        
        int LoggedUserId { get; }

        Task<LoggedUserInfo> LoginLastLoggedUser();

        Task<LoggedUserInfo> LoginUserById(int userId);

        /// <summary>
        /// rememberMe is passed on every interactive login and sign-up, while LoginUserById and
        /// SignInWithTg take none.
        /// </summary>
        Task<LoggedUserInfo> LoginByPassword(string email, string password, bool rememberMe);

        Task<LoggedUserInfo> SignUpAsync(string email, string password, bool rememberMe);

        Task<LoggedUserInfo> SignInWithApple(AppleAuthResult appleAuthResult, bool rememberMe);
        
        Task<LoggedUserInfo> SignInWithFacebook(string accessToken, bool rememberMe);

        /// <summary>
        /// Logs user by OAuth2Token.
        /// </summary>
        Task<LoggedUserInfo> SignInWithTg(OAuth2Token accessToken);

        void Logout();

        IReadOnlyList<UserData> GetRememberedUsers();

        bool LoggedUserAccountSet { get; }
        
        void RemoveRememberMe(int id);

        Task<bool> CheckUserEmailAsync(string email);
    }
}
