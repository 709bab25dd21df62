/*
 * Sends a user's segmentation answers as a JSON POST to "/user/segmentation" through an
 * authenticated gateway operation, and reduces the reply to a success flag. The constructor
 * serializes the form's data once, so the body is fixed before sending. The parser looks only at
 * the status code.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Onboarding.ApiOperation
{
    public class SaveSegmentationAnswersFormApiGatewayOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string Endpoint = "/user/segmentation";

        public SaveSegmentationAnswersFormApiGatewayOperation(ISegmentationAnswersForm answers,
            CancellationToken cancellationToken = default) : base(HttpMethod.Post, Endpoint, cancellationToken)
        {
            if (answers == null)
            {
                throw new ArgumentNullException(nameof(answers));
            }

            // Null values are written into the JSON, so a field that was never set still appears
            // in the body as null.
            SetJsonBody(fastJSON.JSON.ToJSON(answers.GetData(),
                fastJSON.JSON.Parameters.MakeCopy(jsonParameters => { jsonParameters.SerializeNullValues = true; })));

            AcceptJsonAsResponse = true;
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // A null response and a non-success status both give false, and the response body is
            // never read.
            if (response == null || !response.IsSuccessStatusCode)
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
