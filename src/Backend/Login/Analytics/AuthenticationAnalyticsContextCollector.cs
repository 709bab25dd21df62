/*
 * Supplies the login_context analytics context, which Init also attaches to the login,
 * login_failed, registration and registration_failed events. It records an auto_login flag, false
 * by default and true for guest logins, and a provider name derived from the AuthType.
 */
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Backend.Login.Analytics
{
    [UsedImplicitly]
    public class AuthenticationAnalyticsContextCollector : BaseGenericAnalyticsContextDataCollector
    {
        public override string ContextName => "login_context";
        public override void Init(IAnalyticContextDataCollector contextDataCollector)
        {
            base.Init(contextDataCollector);
            // use same provider also for other events that use same context
            DataCollector
                .WithApplyFor("login")
                .WithApplyFor("login_failed")
                .WithApplyFor("registration")
                .WithApplyFor("registration_failed");

            // This is the default for every provider; WithProvider sets it to true only for Guest.
            WithAutoLogin(false);
        }
        
        /// <summary>
        /// Returns this so Register can be chained. Guest gets auto_login true and, through the
        /// default branch of ConvertAuthType, provider "".
        /// </summary>
        public AuthenticationAnalyticsContextCollector WithProvider(AuthType authType)
        {
            if (authType == AuthType.Guest )
            {
                WithAutoLogin(true);
            }

            DataCollector.WithParameterValue("provider", ConvertAuthType(authType));
            return this;
        }

        /// <summary>
        /// Only EmailPass, AppleId and Facebook have names; any other value, Guest included, maps
        /// to an empty string.
        /// </summary>
        private static string ConvertAuthType(AuthType loginType)
        {
            switch (loginType)
            {
                case AuthType.EmailPass:
                    return "email";
                case AuthType.AppleId:
                    return "apple";
                case AuthType.Facebook:
                    return "facebook";
                default:
                    return "";
            }
        }

        private void WithAutoLogin(bool isAutoLogin)
        {
            DataCollector.WithParameterValue("auto_login", isAutoLogin);
        }
    }
}
