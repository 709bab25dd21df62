using Sydenor.Backend.Http.RequestManager;
using UnityEngine;

namespace Sydenor.Backend.Activity.Upload
{
    /// <summary>
    /// Authenticated API gateway operation with an object response type.
    /// </summary>
    public class ActivityUploadCheckApiGatewayOperation : BaseAuthApiGatewayOperation<object>
    {
        /// <summary>
        /// Path appended for the activity upload check request.
        /// </summary>
        private const string FeatureUriPath = "/activities/app";

        /// <summary>
        /// Asks for the uploaded activity; a 404 means the upload is not processed yet.
        /// </summary>
        public ActivityUploadCheckApiGatewayOperation(string activityId, System.Threading.CancellationToken ct, Sydenor.Backend.Http.IRetryHttpRequestAsyncPolicy retryPolicy)
            : base(System.Net.Http.HttpMethod.Get, FeatureUriPath + "/" + activityId, System.Net.Http.HttpCompletionOption.ResponseContentRead, retryPolicy, ct)
        {
        }
    }
}
