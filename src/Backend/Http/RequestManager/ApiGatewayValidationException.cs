/*
 * Exception for a gateway validation failure that keeps the parsed ApiGatewayValidationError, and
 * passes the HTTP status, optional message, raw response body and inner exception to the base
 * exception.
 */
using System;
using System.Net;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http.RequestManager.Model;

namespace Sydenor.Backend.Http.RequestManager
{
	public class ApiGatewayValidationException : BaseWrongApiResponseException
	{
		public ApiGatewayValidationError Error { get; }

		public ApiGatewayValidationException(HttpStatusCode httpStatusCode, ApiGatewayValidationError error,
			string message = null, string rawResponseContent = null, Exception innerException = null)
			: base(message, httpStatusCode, rawResponseContent, innerException)
		{
			Error = error;
		}
	}
}
