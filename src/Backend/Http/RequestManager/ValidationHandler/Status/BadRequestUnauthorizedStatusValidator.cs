/*
 * Handles 400 responses at order 1 by reading the body as an OAuth2 error. Only a parsed error
 * with a non-empty code is passed to OAuth2ValidationHelper and turned into an exception;
 * otherwise nothing is thrown here.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public class BadRequestUnauthorizedStatusValidator : BaseStatusValidator {
        public BadRequestUnauthorizedStatusValidator() : base(HttpStatusCode.BadRequest, 1) { }

        public override async Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default) {
            OAuth2Error error = OAuth2ValidationHelper.TryToParseOAuth2Error(
                response.Content != null ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null);
            if (error != null && !string.IsNullOrEmpty(error.Code)) {
                OAuth2ValidationHelper.OAuth2ErrorHandling(response, error);
            }
        }
    }
}
