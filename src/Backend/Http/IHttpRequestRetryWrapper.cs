/*
 * Packages one HTTP call as a cancellable method that IRetryHttpRequestAsyncPolicy.SendRequest can
 * invoke.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    public interface IHttpRequestRetryWrapper
    {
        Task<HttpResponseMessage> CallAsync(CancellationToken ct);
    }
}
