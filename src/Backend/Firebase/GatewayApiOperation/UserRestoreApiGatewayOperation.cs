/*
 * Sends a GET to the auth restore endpoint with the persisted token as a query parameter and reads
 * back a Firebase custom token. Null is passed where the persist operation passes a retry policy.
 */
using System.Net.Http;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using JetBrains.Annotations;

namespace Sydenor.Backend.Firebase.GatewayApiOperation
{
    public class UserRestoreApiGatewayOperation : BaseApiGatewayOperation<UserRestoreResult>
    {
        private const string TokenParamName = "token";

        public UserRestoreApiGatewayOperation(string persistedToken)
            : base(HttpMethod.Get, "/auth/restore", HttpCompletionOption.ResponseContentRead,
                null)
        {
            // The persisted token goes in the query string under the name token.
            AppendQueryParam(TokenParamName, persistedToken);
        }
    }

    [UsedImplicitly]
    public class UserRestoreResult
    {
        public string CustomToken { get; set; }
    }
}
