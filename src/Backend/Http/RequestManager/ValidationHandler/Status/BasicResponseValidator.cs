/*
 * A fallback validator for every status, sorted last at order 100. Success responses pass, and
 * every failure ends in an exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager.ValidationHandler.Status {
    public class BasicResponseValidator : BaseStatusValidator {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public BasicResponseValidator() : base(null, 100) { }

        public override async Task InvokeValidationAsync(HttpResponseMessage response, CancellationToken ct = default) {
            if (response.IsSuccessStatusCode) {
                return;
            }

            // If the body is missing, empty or not parseable JSON, error stays null and an
            // ApiWrongResponseException carries the status and raw text. A parsed body becomes an
            // ApiErrorException.
            string stringContent = string.Empty;
            ApiError error = null;
            if (response.Content != null) {
                try {
                    stringContent = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(stringContent)) {
                        error = JSON.ToObject<ApiError>(stringContent);
                    }
                } catch (Exception e) {
                    // At most the first 1000 characters of the body are logged.
                    Log.Warn(e, "API: " + GetRequestId(response) + " not a JSON response: " + StringUtils.SubstringMax(stringContent, 1000));
                }
            }

            if (error == null) {
                throw new ApiWrongResponseException("Cannot parse content as JSON (ApiError)", response.StatusCode, stringContent, null);
            }

            throw new ApiErrorException(error);
        }
    }
}
