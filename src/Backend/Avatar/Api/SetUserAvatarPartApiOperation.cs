/*
 * Sends a colour for one avatar part with a POST and parses the reply as the user's updated avatar
 * setup. UpdateUserAvatarPart uses PUT on the same path instead.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class SetUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup> {
        private const string Path = "/avatars/parts/{0}";

        public SetUserAvatarPartApiOperation(string partId, string colorHex, CancellationToken cancellationToken = default) : base(HttpMethod.Post, string.Format(Path, partId), cancellationToken) {
            SetJsonPayloadBody(colorHex);
        }
    }
}
