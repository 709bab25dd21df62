/*
 * Handles 422 responses at order 10 and always throws an ApiGatewayValidationException carrying
 * the status, the raw body and the parsed error.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager.Model;
using PeldaRia.Logging;
using PeldaRia.Utils;
using fastJSON;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public class ValidationErrorStatusValidator : BaseStatusValidator {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public ValidationErrorStatusValidator() : base(HttpStatusCode.UnprocessableEntity, 10) { }

        public override async Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default) {
            var stringContent         = string.Empty;
            ApiGatewayValidationError error = null;
            try {
                // Read and parse failures are only logged, with up to 1000 body characters, so the
                // exception below is still thrown.
                stringContent = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(stringContent)) {
                    error = JSON.ToObject<ApiGatewayValidationError>(stringContent);
                }
            } catch (Exception e) {
                Log.Warn(e, "API: " + GetRequestId(response) + " not a JSON response: " + StringUtils.SubstringMax(stringContent, 1000));
            }

            // An empty or unparseable body gives an error with null code and message instead of a
            // null error.
            throw new ApiGatewayValidationException(response.StatusCode,
                error ?? new ApiGatewayValidationError(),
                null,
                stringContent,
                null);
        }
    }
}
