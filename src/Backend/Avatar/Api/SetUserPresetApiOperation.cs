/*
 * Applies a preset with a colour through a PUT. The response body is ignored, and the result only
 * says whether the call succeeded.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class SetUserPresetApiOperation : BaseAuthApiGatewayOperation<bool> {
        private const string EndpointPath = "/avatars/presets/{0}";

        public SetUserPresetApiOperation(string presetId, string color, CancellationToken cancellationToken = default) : base(HttpMethod.Put, string.Format(EndpointPath, presetId), cancellationToken) {
            SetJsonPayloadBody(color);
        }

        /// <summary>
        /// True only for a non-null response with a success status code; a null response or an
        /// error status gives false.
        /// </summary>
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response) {
            return Task.FromResult(response is {IsSuccessStatusCode: true});
        }
    }
}
