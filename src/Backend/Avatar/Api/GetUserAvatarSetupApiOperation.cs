/*
 * Fetches one user's avatar setup with an authenticated GET. The given uid is inserted into the
 * path, so "abc" requests "/avatars/abc".
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api {
    public class GetUserAvatarSetupApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup> {
        const string RequestPath = "/avatars/{0}";


        public GetUserAvatarSetupApiOperation(string firebaseUid, CancellationToken cancellationToken = default) : base(HttpMethod.Get, string.Format(RequestPath, firebaseUid), cancellationToken) { }
    }
}
