/*
 * Sends a trial-extension request for one campaign and turns the reply into a result or a typed
 * exception. The constructor fixes the POST path and hooks into status validation. Validation
 * failures are rethrown as ExtendTrialApiGatewayOperationException, so callers can read a parsed
 * failure reason. A reply that passes validation becomes a result that carries only its HTTP
 * status code.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public class ExtendTrialApiGatewayOperation : BaseAuthApiGatewayOperation<ExtendTrialApiGatewayOperationResult>
    {
        /// <summary>
        /// The campaign id is inserted into the path unchanged, so a null id gives an empty path
        /// segment.
        /// </summary>
        public ExtendTrialApiGatewayOperation(string campaignId) : base(HttpMethod.Post, $"/subscription/campaigns/{campaignId}/voucher-apply")
        {
            // Wraps the standard status validator: it still runs the usual check, but any
            // ApiGatewayValidationException it throws is replaced by the trial-specific exception.
            ValidationHandlerBuilder.WithCustomization<ValidationErrorStatusValidator>(async (validator, response, ct) =>
            {
                try
                {
                    await validator.InvokeValidationAsync(response, ct);
                }
                catch (ApiGatewayValidationException validationException)
                {
                    // The original exception becomes the inner exception, so its details are kept.
                    throw new ExtendTrialApiGatewayOperationException(validationException);
                }
            });
        }

        /// <summary>
        /// The body is never read. Only the status code is kept, and the result's Success depends
        /// on it alone.
        /// </summary>
        protected override Task<ExtendTrialApiGatewayOperationResult> ParseResponseAsync(HttpResponseMessage response) => Task.FromResult(new ExtendTrialApiGatewayOperationResult(response.StatusCode));
    }
}
