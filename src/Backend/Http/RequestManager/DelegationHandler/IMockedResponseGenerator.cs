/*
 * Decides for each request whether to fake its response and, when it does, builds that
 * HttpResponseMessage.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    public interface IMockedResponseGenerator
    {
        bool ShouldMockRequest(HttpRequestMessage request);
        HttpResponseMessage GenerateResponse(HttpRequestMessage request);
    }
}
