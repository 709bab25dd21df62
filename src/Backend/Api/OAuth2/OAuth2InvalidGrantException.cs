/*
 * OAuth 2 failure for a rejected grant, which also records whether a password reset is required.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2InvalidGrantException : OAuth2Exception
    {
        public bool PasswordResetRequired { get; }
        public OAuth2InvalidGrantException(string message, bool resetRequired = false) : base(message)
        {
            PasswordResetRequired = resetRequired;
        }
    }
}
