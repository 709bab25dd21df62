/*
 * Handles 401 responses first, at order 0. A body that is missing or not an OAuth2 error becomes
 * an OAuth2InvalidGrantException with the reason phrase, and a parsed error goes to
 * OAuth2ErrorHandling, so a 401 reaching this validator always throws.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public class UnauthorizedStatusValidator : BaseStatusValidator {
        public UnauthorizedStatusValidator() : base(HttpStatusCode.Unauthorized, 0) { }

        public override async Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default) {
            OAuth2Error error = OAuth2ValidationHelper.TryToParseOAuth2Error(
                response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null);
            if (error == null) {
                throw new OAuth2InvalidGrantException(response.ReasonPhrase, false);
            } else {
                OAuth2ValidationHelper.OAuth2ErrorHandling(response, error);
            }
        }
    }
}
