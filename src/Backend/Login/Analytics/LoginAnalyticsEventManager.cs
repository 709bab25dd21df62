/*
 * Sends login, registration and profile analytics events through IAnalyticEventManager. Each
 * public method first registers the context collectors it needs (user data, authentication
 * provider). Failure events also register the failure reason. The method then creates and sends
 * the named event. Every method catches any exception and logs it as a warning, so analytics
 * failures do not propagate to the caller.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.User;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login.Analytics
{
    [UsedImplicitly]
    public class LoginAnalyticsEventManager : ILoginAnalyticsEventManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IAnalyticEventManager analyticEventManager;

        public LoginAnalyticsEventManager(IAnalyticEventManager analyticEventManager)
        {
            this.analyticEventManager = analyticEventManager;
        }

        /// <summary>
        /// The user context is registered before the login context, and both before the event is
        /// sent. A null userData makes CreateUserContext throw; that is caught and logged like any
        /// other failure.
        /// </summary>
        public async Task SendLoginSucceededAsync(AuthType authType, UserData userData)
        {
            try
            {
                CreateUserContext(userData);
                CreateLoginContext(authType);
                await SendEventAsync("login");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: login has failed");
            }
        }
        
        public async Task SendLoginFailedAsync(AuthType authType, string reason)
        {
            try
            {
                CreateLoginContext(authType);
                // The reason is registered as the failed context before sending; each *Failed
                // method follows this same order.
                analyticEventManager.RegisterEventFailedContext(reason);
                await SendEventAsync("login_failed");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: login_failed has failed");
            }
        }
        
        public async Task SendSignUpSucceededAsync(AuthType authType)
        {
            try
            {
                CreateLoginContext(authType);
                await SendEventAsync("registration");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: registration has failed");
            }
        }

        public async Task SendSignUpFailedAsync(AuthType authType, string reason)
        {
            try
            {
                CreateLoginContext(authType);
                analyticEventManager.RegisterEventFailedContext(reason);
                await SendEventAsync("registration_failed");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: registration_failed has failed");
            }
        }
        
        /// <summary>
        /// No context is registered for this event.
        /// </summary>
        public async Task SendSignUpScreenViewed()
        {
            try
            {
                await SendEventAsync("registration_form_viewed");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: registration_form_viewed has failed");
            }
        }
        
        public async Task SendUserProfileSetSucceededAsync(UserData userData)
        {
            try
            {
                CreateUserContext(userData);
                await SendEventAsync("user_profile_set");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: user_profile_set has failed");
            }
        }
        
        public async Task SendUserProfileSetFailedAsync(UserData userData, string reason)
        {
            try
            {
                CreateUserContext(userData);
                analyticEventManager.RegisterEventFailedContext(reason);
                await SendEventAsync("user_profile_set_failed");
            }
            catch (System.Exception e)
            {
                Log.Warn(e, "Send event: user_profile_set_failed has failed");
            }
        }
        
        /// <summary>
        /// Builds and registers a user_context with the email and Firebase UID taken from userData.
        /// </summary>
        private void CreateUserContext(UserData userData)
        {
            analyticEventManager.CreateContextDataCollector<UserAnalyticsContextCollector>()
                .WithEmail(userData.Email)
                .WithFirebaseUID(userData.FirebaseUId)
                .Register();
        }

        /// <summary>
        /// Builds and registers a login_context whose provider and auto_login values come from
        /// authType.
        /// </summary>
        private void CreateLoginContext(AuthType authType)
        {
            analyticEventManager.CreateContextDataCollector<AuthenticationAnalyticsContextCollector>()
                .WithProvider(authType)
                .Register();
        }

        /// <summary>
        /// Each call creates a fresh event collector by name and awaits its send.
        /// </summary>
        private async Task SendEventAsync(string eventName)
        {
            await analyticEventManager.CreateEventDataCollector(eventName).SendAsync();
        }
    } 
}
