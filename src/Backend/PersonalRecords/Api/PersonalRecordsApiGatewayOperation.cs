/*
 * Authenticated GET of all personal records from "personal-records", parsed as a
 * PersonalRecordData array. The whole response content is read before completion, and failed
 * requests go through a constant-delay retry policy.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.PersonalRecords.Model.DataContainer;

namespace Sydenor.Backend.PersonalRecords.Api
{
    public class PersonalRecordsApiGatewayOperation : BaseAuthApiGatewayOperation<PersonalRecordData[]>
    {
        private const string Endpoint = "personal-records";

        public PersonalRecordsApiGatewayOperation(CancellationToken cancellationToken = default) : base(
            HttpMethod.Get, Endpoint, HttpCompletionOption.ResponseContentRead,
            new RetryHttpRequestAsyncPolicy.Builder()
                .WithConstDelay(2, 2)
                .Build(),
            cancellationToken)
        {
        }
    }
}
