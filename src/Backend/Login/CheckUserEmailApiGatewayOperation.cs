/*
 * Defines the GET request that asks the API gateway about the state of an email address, read into
 * UserEmailResponseData.
 */
using System.Net.Http;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using UnityEngine.Networking;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Login
{
    public class CheckUserEmailApiGatewayOperation : BaseApiGatewayOperation<UserEmailResponseData>
    {
        private const string UriPath = "/user/email/check-state";

        /// <summary>
        /// The email is URL-escaped before it is appended as the query value, so characters such as
        /// + or @ do not change the query string. ResponseContentRead buffers the whole body before
        /// the call completes.
        /// </summary>
        public CheckUserEmailApiGatewayOperation(string email, IRetryHttpRequestAsyncPolicy retryPolicy)
            : base(HttpMethod.Get, UriPath + "?email=" + UnityWebRequest.EscapeURL(email), HttpCompletionOption.ResponseContentRead, retryPolicy)
        {
            AcceptJsonAsResponse = true;
        }
    }
}
