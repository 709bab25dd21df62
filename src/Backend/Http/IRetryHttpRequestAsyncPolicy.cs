/*
 * Sends an HTTP request under a retry policy. The request can be given in four forms: an
 * HttpRequestMessage with an OAuth2Client, an HttpRequestMessage with a plain HttpClient, a
 * cancellable delegate, or an IHttpRequestRetryWrapper.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http
{
    public interface IRetryHttpRequestAsyncPolicy
    {
        bool IsNeed { get; }

        Task<HttpResponseMessage> SendRequest(
            OAuth2Client client,
            HttpRequestMessage request,
            CancellationToken ct);

        Task<HttpResponseMessage> SendRequest(
            HttpClient client,
            HttpRequestMessage request,
            CancellationToken token);

        /// <summary>
        /// With a delegate, the caller decides how each attempt builds and sends its request.
        /// </summary>
        Task<HttpResponseMessage> SendRequest(
            Func<CancellationToken, Task<HttpResponseMessage>> operation,
            CancellationToken token);
        
        Task<HttpResponseMessage> SendRequest(
            IHttpRequestRetryWrapper requestWrapper,
            CancellationToken token);
    }
}
