/*
 * Google token type; IdToken holds the id_token from the code exchange.
 */
using Sydenor.UI.OAuthProviders;

namespace Sydenor.UI.LoginGoogleWebBrowser
{
    public class GoogleProviderToken : OAuthProviderToken
    {
        public string IdToken { get; set; }
    }
}
