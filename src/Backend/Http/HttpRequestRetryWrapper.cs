using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// One request that a retry policy may send several times: the first call sends the request,
    /// each later call a fresh copy of it, since a sent message cannot be sent again.
    /// </summary>
    public abstract class BaseHttpRequestRetryWrapper : IHttpRequestRetryWrapper
    {
        private readonly HttpRequestMessage request;
        private int calls;

        protected BaseHttpRequestRetryWrapper(HttpRequestMessage request)
        {
            this.request = request;
        }

        public async Task<HttpResponseMessage> CallAsync(CancellationToken ct)
        {
            if (Interlocked.Increment(ref calls) == 1)
            {
                return await SendAsync(request, ct).ConfigureAwait(false);
            }
            using (var copy = await request.CloneAsync().ConfigureAwait(false))
            {
                return await SendAsync(copy, ct).ConfigureAwait(false);
            }
        }

        protected abstract Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken ct);
    }

    /// <summary>
    /// Retries a request on a plain <see cref="HttpClient"/>.
    /// </summary>
    public class HttpRequestRetryWrapper : BaseHttpRequestRetryWrapper
    {
        private readonly HttpClient client;
        private readonly HttpCompletionOption completionOption;

        public HttpRequestRetryWrapper(HttpClient client, HttpRequestMessage request, HttpCompletionOption completionOption)
            : base(request)
        {
            this.client = client;
            this.completionOption = completionOption;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken ct)
        {
            return client.SendAsync(message, completionOption, ct);
        }
    }

    /// <summary>
    /// Retries a request on an <see cref="OAuth2Client"/>, which signs each attempt.
    /// </summary>
    public class OAuth2ClientHttpRequestRetryWrapper : BaseHttpRequestRetryWrapper
    {
        private readonly OAuth2Client client;

        public OAuth2ClientHttpRequestRetryWrapper(OAuth2Client client, HttpRequestMessage request) : base(request)
        {
            this.client = client;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken ct)
        {
            return client.SendAsync(message, ct);
        }
    }
}
