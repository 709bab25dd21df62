/*
 * OAuth 2 failure raised when the client itself is rejected.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2InvalidClientException : OAuth2Exception
    {
        public OAuth2InvalidClientException(string message) : base(message) { }
    }
}
