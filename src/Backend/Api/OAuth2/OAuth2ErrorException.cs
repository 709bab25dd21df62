/*
 * Exception that carries the parsed OAuth 2 error; the one-argument constructor uses an empty
 * message.
 */
namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2ErrorException: OAuth2Exception
    {
        public OAuth2Error Error { get; }

        public OAuth2ErrorException(OAuth2Error error) : this(error, string.Empty) {
            
        }

        public OAuth2ErrorException(OAuth2Error error, string message) : base(message) {
            Error = error;
        }
    }
}
