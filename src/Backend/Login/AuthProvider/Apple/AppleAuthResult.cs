/*
 * Carries the outcome of a Sign in with Apple attempt: the identity token and authorization code
 * bytes, the raw nonce whose hash was sent to Apple, and a status.
 */
namespace Sydenor.Backend.Login.AuthProvider.Apple
{
    public class AppleAuthResult
    {
        public byte[] IdentityToken { get; }
        public byte[] AuthorizationCode { get; }
        public string RawNonce { get; }
        public SignInWithAppleStatus Status { get; }

        public AppleAuthResult(byte[] identityToken, byte[] authorizationCode, string rawNonce, 
                               SignInWithAppleStatus status = SignInWithAppleStatus.Success)
        {
            IdentityToken = identityToken;
            AuthorizationCode = authorizationCode;
            RawNonce = rawNonce;
            Status = status;
        }
        
        /// <summary>
        /// For outcomes without credentials, such as Cancelled or Failed; all data fields are null.
        /// </summary>
        public AppleAuthResult(SignInWithAppleStatus status) 
            : this(null, null, null, status)
        {
        }
    }
}
