/*
 * Facebook token type for the generic web view; it adds no members.
 */
using Sydenor.UI.OAuthProviders;

namespace Sydenor.UI.LoginFacebookWebBrowser 
{
    public class FacebookProviderToken : OAuthProviderToken
    {
    }
}
