/*
 * Outcome of a trial-extension attempt: an optional HTTP status and an optional failure reason.
 * Success is true only for status 204 No Content.
 */
using System.Net;

namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public class ExtendTrialApiGatewayOperationResult
    {
        public ExtendTrialApiGatewayOperationResult(HttpStatusCode statusCode) => StatusCode = statusCode;

        /// <summary>
        /// Leaves StatusCode null, so Success is false. This is used when no HTTP reply could be
        /// turned into a result.
        /// </summary>
        public ExtendTrialApiGatewayOperationResult(ExtendTrialFailureReason failureReason) => FailureReason = failureReason;

        public ExtendTrialApiGatewayOperationResult(HttpStatusCode statusCode, ExtendTrialFailureReason failureReason)
        {
            StatusCode = statusCode;
            FailureReason = failureReason;
        }

        public HttpStatusCode? StatusCode { get; }

        public ExtendTrialFailureReason? FailureReason { get; }

        /// <summary>
        /// Any other status, including 200, or a null status counts as not successful.
        /// </summary>
        public bool Success => StatusCode == HttpStatusCode.NoContent;
    }
}
