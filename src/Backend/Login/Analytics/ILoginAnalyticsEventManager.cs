/*
 * Login, sign-up and profile setup each have a success method and a failure method. A failure
 * reason is optional only for login, and viewing the sign-up screen has its own event.
 */
using System.Threading.Tasks;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login.Analytics
{
    /// <summary>
    /// Responsible for sending login-related events to a preconfigured tracker
    /// </summary>
    public interface ILoginAnalyticsEventManager
    {
        /// <summary>
        /// Login success takes UserData, while sign-up success takes only the auth type.
        /// </summary>
        Task SendLoginSucceededAsync(AuthType authType, UserData userData);
     
        Task SendLoginFailedAsync(AuthType authType, string reason = null);

        Task SendSignUpSucceededAsync(AuthType authType);
        
        Task SendSignUpFailedAsync(AuthType authType, string reason);

        Task SendSignUpScreenViewed();
        
        Task SendUserProfileSetSucceededAsync(UserData userData);

        Task SendUserProfileSetFailedAsync(UserData userData, string reason);
    }
}
