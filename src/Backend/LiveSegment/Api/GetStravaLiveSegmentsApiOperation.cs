/*
 * Fetches live segment data for one route with an authenticated GET, retried under a
 * constant-delay policy. A 400 Bad Request counts as a "no data" outcome: the validator
 * customization skips BasicResponseValidator for it, and ParseResponseAsync returns null instead
 * of parsing the body, so callers get null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sydenor.Backend.LiveSegment.Api.Model;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.RequestManager.ValidationHandler.Status;

namespace Sydenor.Backend.LiveSegment.Api
{
    public class GetStravaLiveSegmentsApiOperation : BaseAuthApiGatewayOperation<LiveSegmentsInfoData>
    {
        private const string Endpoint = "providers/strava/live-segments/routes";

        public GetStravaLiveSegmentsApiOperation(int routeId, CancellationToken cancellationToken = default) :
            base(HttpMethod.Get, $"{Endpoint}/{routeId}", cancellationToken: cancellationToken,
                retryPolicy: new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 2).Build())
        {
            // Any other status, or a null response, goes through the normal validator.
            ValidationHandlerBuilder.WithCustomization<BasicResponseValidator>(async (validator, response, ct) =>
            {
                if (response?.StatusCode == HttpStatusCode.BadRequest)
                    return;
                
                await validator.InvokeValidationAsync(response, ct);
            });
        }

        protected override async Task<LiveSegmentsInfoData> ParseResponseAsync(HttpResponseMessage response)
        {
            // This check must stay in step with the validator skip in the constructor.
            if (response?.StatusCode == HttpStatusCode.BadRequest)
                return null;
            
            return await base.ParseResponseAsync(response);
        }
    }
}
