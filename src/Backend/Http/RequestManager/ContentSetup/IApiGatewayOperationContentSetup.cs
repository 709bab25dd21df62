/*
 * Produces the HttpContent body for an API gateway operation's request.
 */
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.ContentSetup
{
    public interface IApiGatewayOperationContentSetup
    {
        HttpContent CreateHttpContent();
    }
}
