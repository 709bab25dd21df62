/*
 * Defines an authenticated POST to the reactivation-subscription endpoint, whose parsed result
 * carries only the HTTP status code. Validation failures raised by the status validator are
 * rethrown as ActivateBonusApiGatewayOperationException, which exposes a parsed failure reason.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.User.Subscription.ReturningUserBonus
{
    public class ActivateBonusApiGatewayOperation : BaseAuthApiGatewayOperation<ActivateBonusApiGatewayOperationResult>
    {
        public ActivateBonusApiGatewayOperation() : base(HttpMethod.Post, "/subscription/users/subscriptions/create-reactivation-subscription")
        {
            // Wrapping keeps the original validation exception as the inner exception, and lets
            // callers such as TryActivate catch one specific type.
            ValidationHandlerBuilder.WithCustomization<ValidationErrorStatusValidator>(async (validator, response, ct) =>
            {
                try
                {
                    await validator.InvokeValidationAsync(response, ct);

                }
                catch (ApiGatewayValidationException e)
                {
                    throw new ActivateBonusApiGatewayOperationException(e);
                }
            });
        }

        protected override Task<ActivateBonusApiGatewayOperationResult> ParseResponseAsync(HttpResponseMessage response)
        {
            // The body is not read; success is later decided from the status code alone, 204 No
            // Content.
            return Task.FromResult(new ActivateBonusApiGatewayOperationResult(response.StatusCode));
        }
    }
}
