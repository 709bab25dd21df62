/*
 * Replaces the user's whole avatar setup with a PUT that carries the setup object as its JSON
 * body. The reply is parsed back as a setup.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class SetUserAvatarSetupApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup> {
        const string RequestPath = "/avatars";


        public SetUserAvatarSetupApiOperation(UserAvatarSetup setup, CancellationToken cancellationToken = default) : base(HttpMethod.Put, RequestPath, cancellationToken) {
            this.SetJsonBody(setup);
        }
    }
}
