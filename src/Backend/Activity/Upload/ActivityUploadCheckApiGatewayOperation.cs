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
    }
}
