/*
 * Requests the trainer catalogue with a GET, and the response array is parsed into TrainerData by
 * TrainerDataFactory.
 */
using Sydenor.Backend.Api;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Device.Trainers
{
    public class ApiOperationGetTrainers : ApiOperation<IReadOnlyList<TrainerData>>
    {
        protected override HttpMethod HttpMethod => HttpMethod.Get;
        protected override string Uri => "/utility/trainers";

        protected override IReadOnlyList<TrainerData> ParseResultArray(IList<object> json)
        {
            return TrainerDataFactory.ParseTrainerList(json);
        }
    }
}
