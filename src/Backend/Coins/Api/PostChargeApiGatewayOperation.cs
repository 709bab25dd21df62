/*
 * Describes an authenticated POST to the wallet charge endpoint that carries a ChargeRequestData
 * JSON body and expects a ChargeResponseData reply.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia;

namespace Sydenor.Backend.Coins.Api
{
    public class PostChargeApiGatewayOperation : BaseAuthApiGatewayOperation<ChargeResponseData>
    {
        private const string Endpoint = "/wallet/charges/charge";
        
        public PostChargeApiGatewayOperation(ChargeRequestData data, CancellationToken cancellationToken = default) 
            : base(HttpMethod.Post, Endpoint, cancellationToken)
        {
            // Turns off UseValuesOfEnums for this body only, which in fastJSON writes ResourceType
            // as its member name rather than its number.
            SetJsonBody(data, fastJSONConfigurer.GetParameters(p => p.UseValuesOfEnums = false));
        }
    }
}
