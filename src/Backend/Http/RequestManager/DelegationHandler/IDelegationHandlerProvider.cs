/*
 * Supplies the DelegatingHandler to use for requests on a given QueueId.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    public interface IDelegationHandlerProvider
    {
        DelegatingHandler HandlerForRequestQueue(QueueId queue);
    }
}
