/*
 * Describes a GET request for a single training plan, with the plan id written into the path, and
 * expects a TrainingPlanDetailData body. The detail cache provider builds one for each resolve or
 * refresh and sends it on the ServiceRequests queue.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Api
{
    public class TrainingPlanDetailApiGatewayOperation : BaseAuthApiGatewayOperation<TrainingPlanDetailData>
    {
        private const string Endpoint = "training-plans/{0}";
        public TrainingPlanDetailApiGatewayOperation(int trainingPlanId, CancellationToken cancellationToken = default)
            : base(
                HttpMethod.Get,
                string.Format(Endpoint, trainingPlanId),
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
