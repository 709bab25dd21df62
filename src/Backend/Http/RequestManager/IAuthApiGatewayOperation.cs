/*
 * Extends IHttpApiOperation with an operation built from an IOAuthTokenContainer, and with a
 * setter for the language header.
 */
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IAuthApiGatewayOperation : IHttpApiOperation
    {
        IHttpRequestOperation GetAuthHttpOperation(IOAuthTokenContainer token);
        void SetLangHeader(string lang);
    }
}
