/*
 * Facebook login through a web view, with the token returned in the URL fragment. The class builds
 * the dialog URL, recognizes the redirect by its host and path, and reads the token or the error
 * fields from the fragment.
 */
using System;
using System.Net;
using Sydenor.UI.OAuthProviders;
using Sydenor.Backend;
using Sydenor.Backend.Http.UrlProvider;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sydenor.UI.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderWebView : OAuthProviderWebView<FacebookProviderToken>
    {
      
        private const string RedirectUri = "https://app.example/oauthrequest/facebook";
        private const string CookieDomain = ".facebook.com";
        private string appId;
        private Uri redirectUri;

        /// <summary>
        /// Tells the base class which cookie domain belongs to this provider.
        /// </summary>
        protected override string CookieDomainToClean => CookieDomain;

        /// <summary>
        /// Must run before a login URL is built; without it appId stays null.
        /// </summary>
        public void InitRequestParams(string applicationId)
        {
            appId = applicationId;
            redirectUri = new Uri(RedirectUri);
        }

        protected override string BuildRequestedLoginUrl()
        {
            if (String.IsNullOrEmpty(appId))
            {
                return null;
            }
            // The comma is encoded, which gives public_profile%2Cemail.
            string permissionScope = WebUtility.UrlEncode("public_profile,email");
            return $"https://www.facebook.com/dialog/oauth?client_id={appId}&redirect_uri={redirectUri}"
                +$"&response_type=token%2Cgranted_scopes&scope={permissionScope}&display=popup";
        }
       
        protected override FacebookProviderToken ExtractProviderToken(Uri uri)
        {
            // Trim removes the leading '#', then the fragment is split on '&' and each pair is
            // split on '='.
            var outputParams = uri.Fragment.Trim(char.Parse("#")).Split(char.Parse("&"));
            FacebookProviderToken response = new FacebookProviderToken();
            foreach (var param in outputParams)
            {
                var keyValue = param.Split(char.Parse("="));
                switch(keyValue[0])
                {
                    case "access_token":
                        // The token is kept exactly as received, while the error fields are
                        // URL-decoded. Other keys are ignored.
                        response.AccessToken = keyValue[1];
                        break;
                    case "error":
                        response.Error = WebUtility.UrlDecode(keyValue[1]);
                        break;
                    case "error_reason":
                        response.ErrorReason = WebUtility.UrlDecode(keyValue[1]);
                        break;
                    case "error_description":
                        response.ErrorDescription = WebUtility.UrlDecode(keyValue[1]);
                        break;
                }
            }
            return response;
        }

        protected override bool IsExpectedRedirectUri(Uri uri)
        {
            // Both comparisons are ordinal and case-sensitive. A redirect with no fragment is not
            // treated as the result, and the scheme and query are not compared.
            return uri.AbsolutePath.Equals(redirectUri.AbsolutePath, StringComparison.Ordinal) &&
                uri.Host.Equals(redirectUri.Host, StringComparison.Ordinal) &&
                !String.IsNullOrEmpty(uri.Fragment);
        }
    }
}
