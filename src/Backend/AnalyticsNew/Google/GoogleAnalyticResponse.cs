/*
 * Holds the HTTP status code and raw body text from one analytics request; the body defaults to
 * null when not given.
 */
using System.Net;

namespace Sydenor.Backend.AnalyticsNew.Google
{
    public class GoogleAnalyticResponse
    {
        public HttpStatusCode StatusCode { get; }
        
        public string Content { get; }
        
        public GoogleAnalyticResponse(HttpStatusCode statusCode, string content = null)
        {
            StatusCode = statusCode;
            Content = content;
        }
    }
}
