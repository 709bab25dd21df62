/*
 * Posts a completion notice for one trial challenge task to the gateway, retrying with exponential
 * delay, and reports success only for an HTTP 200 response.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.TrialChallenge.Api
{
    public class SaveTrialChallengeTaskCompletedApiOperation : BaseAuthApiGatewayOperation<bool>
    {
        /// <summary>
        /// The task id is inserted verbatim by string.Format in the constructor.
        /// </summary>
        private const string Endpoint = "/personal-challenges/tasks/{0}/complete";

        public SaveTrialChallengeTaskCompletedApiOperation(
            string taskId,
            CancellationToken cancellationToken = default
            ) : base(HttpMethod.Post, string.Format(Endpoint, taskId),
                cancellationToken: cancellationToken,
                retryPolicy: new RetryHttpRequestAsyncPolicy
                    .Builder()
                    .WithExponentialDelay(3, 2)
                    .Build())
        {
        }

        /// <summary>
        /// A null response or any status other than 200 OK yields false rather than throwing. That
        /// includes other 2xx codes such as 204.
        /// </summary>
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response) 
            => Task.FromResult((response != null) && (response.StatusCode == HttpStatusCode.OK));
    }
}
