/*
 * Describes a POST to a training plan's leave path, with the plan id formatted into the URL, and
 * expects a TrainingPlanDetailData response. The response is read in full, and it uses the same
 * constant-delay retry setup as the other training-plan operations.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.TrainingPlan.Model.DataContainer;

namespace Sydenor.Backend.TrainingPlan.Api
{
    public class TrainingPlanLeaveApiGatewayOperation : BaseAuthApiGatewayOperation<TrainingPlanDetailData>
    {
        private const string Endpoint = "training-plans/{0}/leave";
        public TrainingPlanLeaveApiGatewayOperation(int trainingPlanId, CancellationToken cancellationToken = default)
            : base(
                HttpMethod.Post,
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
