/*
 * Describes an authenticated GET to the wallet balance endpoint whose reply is read as
 * BalanceResultData; callers send it through the shared request manager.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Coins.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Coins.Api
{
    public class GetBalanceApiGatewayOperation : BaseAuthApiGatewayOperation<BalanceResultData>
    {
        private const string Endpoint = "/wallet/balance/";
        
        public GetBalanceApiGatewayOperation(CancellationToken cancellationToken = default) : base(HttpMethod.Get, Endpoint, cancellationToken)
        {
        }
    }
}
