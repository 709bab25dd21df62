/*
 * Changes a part's colour with a PUT to the same path that SetUserAvatarPart POSTs to. Only
 * success is reported, not the updated setup.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class UpdateUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<bool> {
        private const string Path = "/avatars/parts/{0}";

        public UpdateUserAvatarPartApiOperation(string partId, string colorHex, CancellationToken cancellationToken = default) : base(HttpMethod.Put, string.Format(Path, partId), cancellationToken) {
            SetJsonPayloadBody(colorHex);
        }

        /// <summary>
        /// The body is not read: any success status gives true, and a null response or an error
        /// status gives false.
        /// </summary>
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response) {
            return Task.FromResult(response is {IsSuccessStatusCode: true});
        }
    }
}
