/*
 * Records a login attempt as a "user_login_action" analytics event. SetType stores the login type,
 * success flag and result on the instance and returns it, so a call to Send can follow directly.
 * Send then adds the three stored values as event parameters and awaits the send. If SetType was
 * never called, the event carries the enum defaults and false.
 */
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using System;
using System.Threading.Tasks;

namespace Sydenor.UI.Login
{
    public class LoginAnalytics : SimpleAnalyticsBase
    {
        private LoginResult loginResult;
        private LoginType type;
        private bool success;

        public LoginAnalytics(IAnalyticEventManager analyticEventManager) : base(analyticEventManager, "user_login_action")
        {
        }

        public ISimpleAnalyticsBase SetType(LoginType type, bool success, LoginResult loginResult)
        {
            this.type = type;
            this.loginResult = loginResult;
            this.success = success;
            return this;
        }

        public override async Task Send()
        {
            // Both enums are sent as their member names through the "G" format, so renaming an
            // enum member changes the reported string.
            eventDataCollector
                .WithParameterValue("login_type", type.ToString("G"))
                .WithParameterValue("login_success", success)
                .WithParameterValue("login_result", loginResult.ToString("G"));

            await eventDataCollector.SendAsync();
        }

        /// <summary>
        /// Each sign-in route has its own success and failure members, so one value records both
        /// the method and the outcome.
        /// </summary>
        public enum LoginResult
        {
            CredentialsSuccess,
            CredentialsInvalid,
            IdSuccess,
            IdFailed,
            FacebookSuccess,
            FacebookFailed,
            AppleSuccess,
            AppleLoginUnsupported,
            AppleLoginCancelled,
            AppleLoginUnknownFail
        }
    }
}
