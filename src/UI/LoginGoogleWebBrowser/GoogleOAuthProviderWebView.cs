/*
 * Google login through a web view, using the authorization-code flow with a PKCE S256 challenge.
 * BuildRequestedLoginUrl creates a new state and code verifier for each request.
 * ExtractProviderToken then parses the redirect query, checks for an error, a code and a matching
 * state, and exchanges the code for access and ID tokens with GoogleTokenRequest. Because the
 * state and verifier are stored in fields, extraction must follow the build of the same request,
 * and any later build replaces them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Sydenor.UI.OAuthProviders;
using Sydenor.Backend;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mapbox.Utils;
using System.Threading;
using Sydenor.Backend.GoogleOAuthProvider;
using PeldaRia.Utils;


namespace Sydenor.UI.LoginGoogleWebBrowser
{
    public class GoogleOAuthProviderWebView : OAuthProviderWebView<GoogleProviderToken>
    {
        private const string AuthorizedRedirectURI = "https://auth-dev.example/__/auth/handler";
        private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
        private string state;
        private string codeVerifier;
        private string clientID;
        private string clientSecret;

        /// <summary>
        /// The credentials are stored first, so the parameterless overload runs with these values
        /// rather than earlier ones.
        /// </summary>
        public void InitRequestParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
            InitRequestParams();
        }

        protected override string BuildRequestedLoginUrl()
        {
            // With no client ID or no secret, no URL is built and null is returned.
            if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(clientSecret))
            {
                return null;
            }
            state = RandomDataBase64url(32);
            codeVerifier = RandomDataBase64url(32);
            // The challenge is the base64url form of the SHA-256 hash of the verifier.
            string codeChallenge = Base64urlencodeNoPadding(Sha256(codeVerifier));

            return $"{AuthorizationEndpoint}?response_type=code" +
                $"&scope=openid" +
                $"&redirect_uri={Uri.EscapeDataString(AuthorizedRedirectURI)}" +
                $"&client_id={clientID}" +
                $"&state={state}" +
                $"&code_challenge={codeChallenge}" +
                $"&code_challenge_method=S256";
        }

        protected override GoogleProviderToken ExtractProviderToken(Uri uri)
        {
            string code;
            string stateFromResponse;

            Dictionary<string, string> queryParameters = ParseQueryString(uri);

            // get the state and Authorization code from the response
            queryParameters.TryGetValue("error", out string error);
            // A provider error is returned before the code and state are checked.
            if (!string.IsNullOrEmpty(error))
            {
                return new GoogleProviderToken { Error = Uri.UnescapeDataString(error) };
            }
            queryParameters.TryGetValue("code", out code);
            queryParameters.TryGetValue("state", out stateFromResponse);

            // check for valid response
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(stateFromResponse))
            {
                return new GoogleProviderToken { Error = "Malformed authorization response. " + uri.Query };
            }

            // A state that differs from the one made by the last BuildRequestedLoginUrl is
            // rejected, and the received value goes into the message.
            if (stateFromResponse != state)
            {
                return new GoogleProviderToken { Error = $"Received request with invalid state ({stateFromResponse})" };
            }

            // perform the token exchange request, blocking main thread
            return Task.Run(() => PerformCodeExchange(code, codeVerifier, AuthorizedRedirectURI)).WaitAndUnwrapException();
        }

        protected override bool IsExpectedRedirectUri(Uri uri)
        {
            // A case-insensitive prefix match on the original string, so any query after the
            // handler path still matches. A null URI is rejected.
            return uri != null && uri.OriginalString.StartsWith(AuthorizedRedirectURI, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// If the response has no access_token or id_token key, that property is left null. The
        /// request cannot be cancelled.
        /// </summary>
        private async Task<GoogleProviderToken> PerformCodeExchange(string code, string codeVerifier, string redirectURI)
        {
            GoogleTokenRequest googleTokenRequest = new GoogleTokenRequest(code, codeVerifier, redirectURI, clientID, clientSecret);
            IDictionary<string, string> response = await googleTokenRequest.SendAsync(CancellationToken.None);
            response.TryGetValue("access_token", out string accessToken);
            response.TryGetValue("id_token", out string idToken);
            return new GoogleProviderToken { AccessToken = accessToken, IdToken = idToken };
        }

        // Parses URL parameters and puts them in a key/value dictionary.
        private static Dictionary<string, string> ParseQueryString(Uri uri)
        {
            // Substring(1) drops the leading '?', and a parameter with no '=' maps its key to
            // null.
            return uri.Query.Substring(1).Split('&')
                .Select(q => q.Split('='))
                .ToDictionary(q => q.FirstOrDefault(), q => q.Skip(1).FirstOrDefault());
        }

        private static byte[] Sha256(string inputStirng)
        {
            // ASCII is enough because the verifier is base64url text.
            byte[] bytes = Encoding.ASCII.GetBytes(inputStirng);
            SHA256Managed sha256 = new SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        private static string RandomDataBase64url(uint length)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[length];
            rng.GetBytes(bytes);
            return Base64urlencodeNoPadding(bytes);
        }

        // Base64url-encoding with no padding.
        private static string Base64urlencodeNoPadding(byte[] buffer)
        {
            // For 32 bytes, the 44 base64 characters end in one '=', so dropping it leaves 43;
            // both the state and the verifier and the challenge have this length.
            string base64 = Convert.ToBase64String(buffer);
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            base64 = base64.Replace("=", "");
            return base64;
        }
    }
}
