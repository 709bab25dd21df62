/*
 * Holds the outcome of a bonus activation as an optional HTTP status, an optional failure reason
 * and a derived Success flag. It also maps gateway error codes to failure reasons.
 */
using System.Net;

namespace Sydenor.Backend.User.Subscription.ReturningUserBonus
{
    public class ActivateBonusApiGatewayOperationResult
    {
        public ActivateBonusApiGatewayOperationResult(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public ActivateBonusApiGatewayOperationResult(ActivateBonusFailureReason failureReason)
        {
            FailureReason = failureReason;
        }

        public ActivateBonusApiGatewayOperationResult(HttpStatusCode statusCode, ActivateBonusFailureReason failureReason)
        {
            StatusCode = statusCode;
            FailureReason = failureReason;
        }

        public HttpStatusCode? StatusCode { get; }

        public ActivateBonusFailureReason? FailureReason { get; }

        /// <summary>
        /// True only for 204 No Content. A result built from a failure reason alone has a null
        /// status, so it is never successful.
        /// </summary>
        public bool Success => StatusCode == HttpStatusCode.NoContent;
    }

    public static class ActivateBonusFailureReasonExtension
    {
        public static ActivateBonusFailureReason ParseString(string value)
        {
            // Matching is exact and case-sensitive; a null code falls through to GeneralError.
            return value switch
            {
                "user_not_in_campaign" => ActivateBonusFailureReason.UserNotInCampaign,
                _ => ActivateBonusFailureReason.GeneralError
            };
        }
    }
}
