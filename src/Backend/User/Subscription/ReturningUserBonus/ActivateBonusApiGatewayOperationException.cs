/*
 * Adds a FailureReason to the gateway validation exception for the bonus activation call. The
 * reason is parsed from the error code in the gateway response.
 */
using System;
using System.Net;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.Model;

namespace Sydenor.Backend.User.Subscription.ReturningUserBonus
{
    public class ActivateBonusApiGatewayOperationException : ApiGatewayValidationException
    {
        public ActivateBonusFailureReason FailureReason { get; }

        public ActivateBonusApiGatewayOperationException(
            HttpStatusCode code,
            ApiGatewayValidationError error,
            string message,
            Exception innerException)
            : base(code, error, message, null, innerException)
        {
            // GeneralError stays when there is no error object. Otherwise the code is mapped:
            // "user_not_in_campaign" gives UserNotInCampaign, and any other code gives
            // GeneralError.
            FailureReason = ActivateBonusFailureReason.GeneralError;
            if (error == null)
                return;

            FailureReason = ActivateBonusFailureReasonExtension.ParseString(error.Code);
        }

        /// <summary>
        /// Copies status, error and message from the wrapped exception and keeps that exception as
        /// the inner one.
        /// </summary>
        public ActivateBonusApiGatewayOperationException(ApiGatewayValidationException validationException)
            : this(validationException.HttpStatusCode, validationException.Error, validationException.Message,
                validationException)
        {
        }
    }
}
