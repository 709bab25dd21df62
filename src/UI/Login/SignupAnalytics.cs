/*
 * Records a sign-up outcome as a "user_signup_action" analytics event. A SetType overload stores a
 * success flag and a result, either given directly or derived from an exception. Send reports the
 * flag and the result's name.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.UI.Login
{
    public class SignupAnalytics : SimpleAnalyticsBase
    {
        private SignupResult signupResult;
        private bool success;

        /// <summary>
        /// With its defaults, SetType() records a successful sign-up.
        /// </summary>
        public ISimpleAnalyticsBase SetType(bool success = true, SignupResult signupResult = SignupResult.Success)
        {
            this.signupResult = signupResult;
            this.success = success;
            return this;
        }

        /// <summary>
        /// Every exception is recorded as a failure. Only the result member depends on the
        /// exception's type.
        /// </summary>
        public ISimpleAnalyticsBase SetType(Exception resultException)
        {
            // UnknownProblem stays for any type not listed below, and also for null, since a type
            // pattern never matches null.
            var loadImageResult = SignupResult.UnknownProblem;

            // Cases are tested top to bottom, so an exception matching more than one pattern takes
            // the first.
            switch (resultException)
            {
                case OAuth2InvalidClientException _:
                    loadImageResult = SignupResult.InvalidClient;
                    break;
                case OAuth2InvalidGrantException grantException:
                    // A grant error that requires a password reset is reported apart from plain
                    // invalid credentials.
                    if (grantException.PasswordResetRequired)
                    {
                        loadImageResult = SignupResult.PasswordResetRequired;    
                        break;
                    }
                    loadImageResult = SignupResult.InvalidCredentials;
                    break;
                case ApiNetworkException _:
                    loadImageResult = SignupResult.ApiProblem;
                    break;
                // Any other BackendException is also counted as invalid credentials.
                case BackendException _:
                    loadImageResult = SignupResult.InvalidCredentials;
                    break;
            }

            return SetType(false, loadImageResult);
        }

        public override async Task Send()
        {
            eventDataCollector
                .WithParameterValue("signup_success", success)
                .WithParameterValue("signup_result", signupResult.ToString("G"));

            await eventDataCollector.SendAsync();
        }

        public SignupAnalytics(IAnalyticEventManager analyticEventManager) : base(analyticEventManager,
            "user_signup_action")
        {
        }

        /// <summary>
        /// Send reports these as member names, so renaming a member changes the reported value.
        /// </summary>
        public enum SignupResult
        {
            Success,
            InvalidClient,
            PasswordResetRequired,
            InvalidCredentials,
            ApiProblem,
            UnknownProblem
        }
    }
}
