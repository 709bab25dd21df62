/*
 * Requests a persistence token for the current user with a POST to the auth persist endpoint. The
 * request uses a retry policy built with a retry count of 2 and an exponential delay of 3 seconds.
 * The token is read from the persistenceToken JSON field.
 */
using System.Net.Http;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using System.Runtime.Serialization;
using static Sydenor.Backend.Http.RetryHttpRequestAsyncPolicy;

namespace Sydenor.Backend.Firebase.GatewayApiOperation
{
    public class UserPersistApiGatewayOperation : BaseAuthApiGatewayOperation<UserPersistResult>
    {
        private const string Path = "/auth/persist";

        public UserPersistApiGatewayOperation(System.Threading.CancellationToken ct = default)
            : base(HttpMethod.Post, Path, HttpCompletionOption.ResponseContentRead, new Builder().WithExponentialDelay(retryCount: 2, delayInSeconds: 3).Build(), ct)
        {
        }
    }

    [UsedImplicitly]
    public class UserPersistResult
    {
        /// <summary>
        /// Maps the JSON name persistenceToken onto a property with a different name.
        /// </summary>
        [DataMember(Name = "persistenceToken")]
        public string PersistentToken { get; set; }
    }
}
