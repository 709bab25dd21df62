/*
 * Builds a POST request that uploads one activity record to the "lorvavo/activity" endpoint, and
 * checks the reply. The constructor sets a constant-delay retry policy and serialises the request
 * data as the JSON body. ParseResponseAsync lets the base class decode the reply. It accepts the
 * reply only when the status field reads "ok", and otherwise throws ApiWrongResponseException
 * carrying the HTTP status code.
 */
using JetBrains.Annotations;
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia;

namespace Sydenor.Backend.LorvaVo.Api {
    public class SendTgActivityApiOperation : BaseAuthApiGatewayOperation<SendTgActivityApiOperationResponseData> {

        const string OperationPath = "lorvavo/activity";
        
        public SendTgActivityApiOperation(TgActivityRequestData requestData, CancellationToken cancellationToken = default(CancellationToken))
            : base(HttpMethod.Post, OperationPath,
                retryPolicy: new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 20).Build(), cancellationToken: cancellationToken)
        {
            // The null check runs after the base constructor, so the retry policy is already built
            // when this throws.
            if (requestData == null) {
                throw new ArgumentNullException("requestData");
            }

            AcceptJsonAsResponse = true;
            // With UseValuesOfEnums off, fastJSON writes enum members by name rather than by
            // number, so fields such as ActivityType go out as text.
            var parameters = fastJSONConfigurer.GetParameters(p => p.UseValuesOfEnums = false);
            SetJsonBody(requestData, parameters);
        }
    
        protected override async Task<SendTgActivityApiOperationResponseData> ParseResponseAsync(HttpResponseMessage response) {
            SendTgActivityApiOperationResponseData responseData = await base.ParseResponseAsync(response);

            if (responseData == null) {
                throw new ApiWrongResponseException("Expected value: Ok, but was empty", response.StatusCode);
            }
            // The comparison ignores case, so "ok", "Ok" and "OK" all pass; a null status fails
            // here and is reported in the message.
            if (!"ok".Equals(responseData.Status, StringComparison.OrdinalIgnoreCase)) {
                throw new ApiWrongResponseException($"Expected value: Ok, but was: {responseData.Status}", response.StatusCode);
            }
            return responseData;
        }
    }

    public class SendTgActivityApiOperationResponseData {
        [DataMember(Name = "status")]
        [UsedImplicitly]
        public string Status { get; set; }
    }
}
