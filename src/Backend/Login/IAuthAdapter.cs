/*
 * Turns a Facebook token, an email and password, a new account, or Apple tokens with a nonce into
 * an OAuth2Token, and also offers sign-out and mapping of auth exceptions.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Outcome of a Sign in with Apple attempt; Unknown is 0, so a default-initialised value reads
    /// as Unknown.
    /// </summary>
    public enum SignInWithAppleStatus
    {
        Unknown = 0,
        Unsupported = 1,
        Success = 2,
        Cancelled = 3,
        Failed = 4
    }

    public interface IAuthAdapter
    {
        Task<OAuth2Token> SignInByFacebookTokenAsync(string accessToken);
        Task<OAuth2Token> LoginByUserCredentialsAsync(string email, string password);
        Task<OAuth2Token> SignUpByUserCredentialsAsync(string user, string password);
        Task<OAuth2Token> SignInByAppleTokensAsync(
            byte[] identityToken,
            byte[] authorizationCode,
            string rawNonce);

        void SignOut();

        Exception HandleAuthException(Exception e, AuthType authType);
    }
}
