/*
 * Wraps one HTTP POST of a ready JSON string to the given URI as a request operation whose parsed
 * result keeps the status code and body text.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.AnalyticsNew.Google
{
    public class GoogleAnalyticApiOperation : BaseHttpApiOperation<GoogleAnalyticResponse>
    {
        public GoogleAnalyticApiOperation(string jsonContent, Uri gaUri, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default)
            : base(HttpMethod.Post, gaUri,
                HttpCompletionOption.ResponseContentRead, retryPolicy, cancellationToken)
        {
            SetJsonBody(jsonContent);
            DetailedInfoLog = false;
        }

        protected override async Task<GoogleAnalyticResponse> ParseResponseAsync(HttpResponseMessage response)
        {
            var status = response.StatusCode;
            // The whole body is read as text for every status; this method itself never checks
            // whether the status was a success.
            var content = await response.Content.ReadAsStringAsync();
            return new GoogleAnalyticResponse(status, content);
        }
    }
}
