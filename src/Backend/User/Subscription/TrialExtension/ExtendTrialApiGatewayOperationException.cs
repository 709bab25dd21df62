/*
 * Validation exception for a trial extension that adds a FailureReason parsed from the server's
 * error code. If no error object is present, the reason stays GeneralError.
 */
using System;
using System.Net;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.Model;

namespace Sydenor.Backend.User.Subscription.TrialExtension
{
    public class ExtendTrialApiGatewayOperationException : ApiGatewayValidationException
    {
        public ExtendTrialFailureReason FailureReason { get; }

        /// <summary>
        /// Passes null as the fourth base argument. The status code, error and message are
        /// forwarded unchanged.
        /// </summary>
        public ExtendTrialApiGatewayOperationException(HttpStatusCode code, ApiGatewayValidationError error, string message, Exception innerException) : base(code, error, message, null, innerException)
        {
            // Set before the null check so that a missing error still leaves a defined reason.
            FailureReason = ExtendTrialFailureReason.GeneralError;

            if (error is null)
            {
                return;
            }

            // Unknown or null codes also map to GeneralError through ParseString.
            FailureReason = ExtendTrialFailureReasonExtension.ParseString(error.Code);
        }

        /// <summary>
        /// Copies status, error and message from a generic validation exception and keeps that
        /// exception as the inner one.
        /// </summary>
        public ExtendTrialApiGatewayOperationException(ApiGatewayValidationException validationException) : this(validationException.HttpStatusCode, validationException.Error, validationException.Message, validationException)
        {
        }
    }
}
