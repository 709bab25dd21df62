/*
 * Describes an API call that carries its own retry policy, request id and cancellation token, and
 * that produces an IHttpRequestOperation to run.
 */
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpApiOperation
    {
        IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

        string GetRequestId();
        void SetCancellationToken(CancellationToken ct);
        IHttpRequestOperation CreateOperation();
    }
}
