/*
 * Settings for the OAuth 2 server and client that the token requests use.
 */
using System;

namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2Config
    {
        public Uri ServerUri;
        public string AccessTokenUri;
        public string ClientId;
        public string ClientSecret;
        public string Scope;
    }
}
