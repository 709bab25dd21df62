/*
 * Parses OAuth2 error bodies and maps them to exceptions; OAuth2ErrorHandling throws on every
 * path.
 */
using System;
using System.Net.Http;
using fastJSON;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public static class OAuth2ValidationHelper {
        public static void OAuth2ErrorHandling(HttpResponseMessage response, OAuth2Error error) {
            // Codes are compared case-insensitively. For invalid_grant, PASSWORD_RESET_REQUIRED
            // sets the grant exception's flag to true. The four listed descriptions become an
            // OAuth2ErrorException whose Code is that description, and any other description gives
            // the flag false.
            if ("invalid_client".Equals(error.Code, StringComparison.OrdinalIgnoreCase)) {
                throw new OAuth2InvalidClientException((error.Description ?? response.ReasonPhrase));
            }

            if ("invalid_grant".Equals(error.Code, StringComparison.OrdinalIgnoreCase)) {
                if ("PASSWORD_RESET_REQUIRED".Equals(error.Description, StringComparison.OrdinalIgnoreCase)) {
                    throw new OAuth2InvalidGrantException((error.Description ?? response.ReasonPhrase), true);
                }

                if ("EMAIL_NOT_FOUND".Equals(error.Description, StringComparison.OrdinalIgnoreCase) ||
                    "INVALID_PASSWORD".Equals(error.Description, StringComparison.OrdinalIgnoreCase) ||
                    "USER_DISABLED".Equals(error.Description, StringComparison.OrdinalIgnoreCase) ||
                    "TOO_MANY_ATTEMPTS_TRY_LATER".Equals(error.Description, StringComparison.OrdinalIgnoreCase)) {
                    throw new OAuth2ErrorException(new OAuth2Error {
                        Code = error.Description
                    });
                }

                throw new OAuth2InvalidGrantException((error.Description ?? response.ReasonPhrase), false);
            }

            // Any other code keeps the parsed error and adds the response's reason phrase.
            throw new OAuth2ErrorException(error, response.ReasonPhrase);
        }

        /// <summary>
        /// Returns null for empty input or any parse failure, so callers need only a null check.
        /// </summary>
        public static OAuth2Error TryToParseOAuth2Error(string content) {
            try {
                if (!string.IsNullOrEmpty(content)) {
                    return JSON.ToObject<OAuth2Error>(content);
                }
            } catch (Exception) {
                // Ignore
            }

            return null;
        }
    }
}
