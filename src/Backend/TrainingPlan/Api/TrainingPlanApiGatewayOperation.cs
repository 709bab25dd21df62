/*
 * Describes a GET request to the training-plans endpoint whose response is read in full and
 * deserialized into an array of TrainingPlanData. The list cache provider creates one per fetch
 * and calls SendAsync on it.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Api
{
    public class TrainingPlanApiGatewayOperation : BaseAuthApiGatewayOperation<TrainingPlanData[]>
    {
        private const string Endpoint = "training-plans";

        /// <summary>
        /// The endpoint is fixed, so every instance requests the same list and only the
        /// cancellation token varies.
        /// </summary>
        public TrainingPlanApiGatewayOperation(CancellationToken cancellationToken = default)
            : base(
                HttpMethod.Get, 
                Endpoint,
                HttpCompletionOption.ResponseContentRead,
                new RetryHttpRequestAsyncPolicy.Builder()
                    .WithConstDelay(2, 2)
                    .Build(),
                cancellationToken
            )
        {
        }
    }
}
