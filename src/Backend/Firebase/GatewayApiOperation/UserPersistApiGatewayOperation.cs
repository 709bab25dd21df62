using System.Net.Http;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using System.Runtime.Serialization;
using Sydenor.Backend.Http.RetryHttpRequestAsyncPolicy;
using WebRequest = Sydenor.Backend.Http.RequestManager.WebRequest;

namespace Sydenor.Backend.Firebase.GatewayApiOperation
{
    public class UserPersistApiGatewayOperation : BaseAuthApiGatewayOperation<UserPersistResult>
    {
        private const string Path = "/auth/persist";

        /// <summary>
        /// Retries with an exponential delay, using a delay step of 3 and two attempts.
        /// </summary>
        public UserPersistApiGatewayOperation(System.Threading.CancellationToken ct = default)
            : base(HttpMethod.Post, Path, HttpCompletionOption.ResponseContentRead, new Builder().WithExponentialDelay(delayStep: 3, attempts: 2).Build(), ct)
        {
        }
    }

    [UsedImplicitly]
    public class UserPersistResult
    {
        /// <summary>
        /// The JSON field is "persistenceToken", while the property is named PersistentToken.
        /// </summary>
        [DataMember(Name = "persistenceToken")]
        public string PersistentToken { get; set; }
    }
}
