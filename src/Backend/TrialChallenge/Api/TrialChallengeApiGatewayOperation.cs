/*
 * Requests the trial challenge task list as a GET with a language query parameter, retrying with a
 * constant delay. Turning the response into TrialChallengeData is left to the base operation.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrialChallenge.Model.DataContainer;

namespace Sydenor.Backend.TrialChallenge.Api
{
    public class TrialChallengeApiGatewayOperation : BaseAuthApiGatewayOperation<TrialChallengeData>
    {
        /// <summary>
        /// Unlike the completion endpoint, this path has no leading slash.
        /// </summary>
        private const string Endpoint = "personal-challenges/tasks";

        public TrialChallengeApiGatewayOperation(
            string language,
            CancellationToken cancellationToken = default
        ) : base(HttpMethod.Get, Endpoint,
            cancellationToken: cancellationToken,
            retryPolicy: new RetryHttpRequestAsyncPolicy
                .Builder()
                .WithConstDelay(2, 2)
                .Build())
        {
            AppendQueryParam("language", language);
        }
    }
}
