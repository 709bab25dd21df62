using System;
using System.Net;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API answered with something the app cannot use; keeps the status code and the raw body.
    /// </summary>
    public abstract class BaseWrongApiResponseException : ApiException
    {
        protected BaseWrongApiResponseException(string message, HttpStatusCode httpStatusCode,
            string rawResponseContent, Exception innerException)
            : base(message, innerException)
        {
            HttpStatusCode = httpStatusCode;
            RawResponseContent = rawResponseContent;
        }

        public HttpStatusCode HttpStatusCode { get; }

        public string RawResponseContent { get; }
    }

    /// <summary>
    /// The response was empty, not JSON, or not what the operation expects.
    /// </summary>
    public class ApiWrongResponseException : BaseWrongApiResponseException
    {
        public ApiWrongResponseException(string message, HttpStatusCode httpStatusCode,
            string rawResponseContent = null, Exception innerException = null)
            : base(message, httpStatusCode, rawResponseContent, innerException)
        {
        }
    }
}
