/*
 * Common base exception for OAuth 2 failures, so callers can catch all of them together.
 */
using System;

namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2Exception: Exception
    {
        public OAuth2Exception(string message): base(message) {}
    }
}
