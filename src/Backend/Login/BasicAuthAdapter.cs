/*
 * Implements IAuthAdapter for email-and-password accounts only, since Facebook and Apple sign-in
 * throw NotSupportedException. Login sends a token request through the shared request manager on
 * the service-request queue. Sign-up posts a new user and takes the OAuth2 token from the raw
 * response. HandleAuthException turns a failure from either path into an exception for the caller
 * to throw. It logs every failure and wraps most of them in a BackendException whose message comes
 * from the localized string table.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class BasicAuthAdapter: IAuthAdapter
    {
        private readonly HttpRequestManager requestManager;

        public BasicAuthAdapter()
        {
            // Resolved once from the IoC container when the adapter is created. Only login uses
            // it, because sign-up sends through SendRawAsync without it.
            requestManager = IoC.Get<HttpRequestManager>();
        }


        public Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken)
        {
            throw new System.NotSupportedException();
        }

        public async Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password)
        {
            var apiOperation = new GetAccessTokenOperation(email, password);
            return await apiOperation.SendAsync(requestManager, QueueId.ServiceRequests);
        }

        public async Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password)
        {
            // Guid.ToString() gives 36 characters in 8-4-4-4-12 groups. The first 24 keep the
            // first four groups and their hyphens, as in "3f2a9c1e-7b4d-4e21-9a0f-", and this
            // becomes the user name.
            var tokenGuid = System.Guid.NewGuid().ToString().Substring(0, 24);
            // The user argument goes into the email position of ApiOperationSignUp, after the
            // generated name.
            var apiOperation = new ApiOperationSignUp(tokenGuid, user, password);
            var rawData = await apiOperation.SendRawAsync(true);
            return rawData.Token;
        }

        public Task<OAuth2Token> SignInByAppleTokensAsync(byte[] identityToken, byte[] authorizationCode, string rawNonce)
        {
            throw new System.NotSupportedException();
        }

        public void SignOut()
        {
            
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Returns the exception instead of throwing it, so the caller decides what to raise. Every
        /// case logs a warning tagged with the adapter name.
        /// </summary>
        public System.Exception HandleAuthException(System.Exception e, AuthType authType)
        {
            switch (e)
            {
                // Invalid-client and invalid-grant errors are logged and returned unchanged, with
                // no localized wrapper.
                case OAuth2InvalidClientException _:
                case OAuth2InvalidGrantException _:
                    Log.Warn(e, "{Adapter} Sign in/up error: {Message}", nameof(BasicAuthAdapter), e.Message);
                    return e;
                // OAuth2 errors get a message chosen by their string code, API errors by their
                // numeric code, and any other exception gets the generic login error.
                case OAuth2ErrorException exception:
                    Log.Warn(exception, "{Adapter} Sign in/up error: {Code}, {Message}", nameof(BasicAuthAdapter), exception.Error.Code, exception.Error.Description);
                    return new BackendException(GetLocalizedAuthErrorMessage(exception.Error), exception);
                case ApiErrorException apiErrorException:
                    Log.Warn(apiErrorException, "{Adapter} Sign in/up error: {Code}, {Message}", nameof(BasicAuthAdapter), apiErrorException.Error.Code, apiErrorException.Error.Message);
                    return new BackendException(GetLocalizedErrorMessage(apiErrorException.Error.Code), apiErrorException);
                default:
                    Log.Warn(e, "{Adapter} Sign in/up error: {Message}", nameof(BasicAuthAdapter), e.Message);
                    return new BackendException(GetLocalizedErrorMessage(), e);
            }
        }
        
        private static string GetLocalizedAuthErrorMessage(OAuth2Error error)
        {
            // A null error or null code becomes an empty string and falls through to the generic
            // message. ToUpper makes matching ignore case, so "invalid_password" selects the
            // invalid email or password text.
            var error_code = @error?.Code?.ToUpper() ?? string.Empty;
            return error_code switch
            {
                "EMAIL_NOT_FOUND" or "INVALID_PASSWORD" => I18n.Other.Get("loginInvalidEmailOrPasswordError"),
                "USER_DISABLED" => I18n.Other.Get("LoginUserDisabledErrorMessage"),
                "TOO_MANY_ATTEMPTS_TRY_LATER" => I18n.Other.Get("LoginTooManyAttemptsErrorMessage"),
                _ => I18n.Other.Get("loginError")
            };
        }

        /// <summary>
        /// The default of -1, or any code other than 4081, gives the generic login error. Code 4081
        /// gives a message formatted with AppConfig.MyWeb.
        /// </summary>
        private static string GetLocalizedErrorMessage(int errorCode = -1)
        {
            string result;
            switch (errorCode)
            {
                case 4081:
                    result = I18n.Other.Get("signupAlreadySydenorUserByEmailAndPass", AppConfig.MyWeb);
                    break;
                default:
                    result = I18n.Other.Get("loginError");
                    break;
            }
            return result;
        }
    }
}
