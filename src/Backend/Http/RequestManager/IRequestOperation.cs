/*
 * Exposes a request's cancellation token and whether the request was cancelled.
 */
using System.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IRequestOperation
    {
        CancellationToken CancellationToken { get; }

        bool IsCancelled { get; }
    }
}
