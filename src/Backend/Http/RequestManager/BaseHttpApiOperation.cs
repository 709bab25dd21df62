/*
 * Builds, sends and parses one JSON API call whose result is deserialized into T. Callers first
 * set the query parameters, body, JWT, timeout and cancellation token. They then call one of the
 * SendAsync overloads, which either queue the call through HttpRequestManager or send it straight
 * on an HttpClient. Either way the response goes through SendInternalAsync, which validates it by
 * status code and logs or wraps any failure. ParseResponseAsync then turns it into T, and the
 * response is disposed. CreateRequest rebuilds the HttpRequestMessage from the stored state on
 * every CreateOperation call, so each attempt gets its own message.
 */
#pragma warning disable 4014

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http.RequestManager.ContentSetup;
using Sydenor.Backend.Http.RequestManager.ValidationHandler;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http.RequestManager
{
    [PublicAPI]
    public abstract class BaseHttpApiOperation<T> : IHttpApiOperation
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Used by CreateRequest whenever Timeout is left null.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30.0);

        /// <summary>
        /// Debug-level request logging needs both the logger's debug level and the
        /// DebugApiOperation setting to be on.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugApiOperation;

        /// <summary>
        /// Each action adds headers and returns whether it did. The set keeps a delegate instance
        /// only once, even if it is added twice.
        /// </summary>
        protected readonly ISet<Func<HttpRequestHeaders, bool>> headersAddActions;

        /// <summary>
        /// Format of one encoded key=value pair in a query or form string.
        /// </summary>
        private const string QueryTemplate = "{0}={1}";

        private readonly HttpCompletionOption completionOption;

        private readonly HttpMethod method;

        private readonly Uri uri;

        /// <summary>
        /// Holds the last body chosen by a Set*Body call, since each call replaces the previous
        /// one. Null means the request is sent without content.
        /// </summary>
        private IApiGatewayOperationContentSetup contentSetup;

        /// <summary>
        /// Replaced by SetCancellationToken only while it is still CancellationToken.None.
        /// </summary>
        protected CancellationToken CancellationToken;

        /// <summary>
        /// Passes a null retry policy, so the default policy from the main constructor applies.
        /// </summary>
        protected BaseHttpApiOperation(HttpMethod method, Uri endpointHost, string endpointPath,
            HttpCompletionOption completionOption,
            CancellationToken cancellationToken = default) : this(method, endpointHost, endpointPath, completionOption,
            null, cancellationToken)
        {
        }

        /// <summary>
        /// Joins host and path through HttpUtils.CreateEndpointUri before delegating to the
        /// Uri-based constructor.
        /// </summary>
        protected BaseHttpApiOperation(HttpMethod method, Uri endpointHost, string endpointPath,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default) : this(
            method, HttpUtils.CreateEndpointUri(endpointHost, endpointPath), completionOption, retryPolicy,
            cancellationToken)
        {
        }


        protected BaseHttpApiOperation(HttpMethod method, Uri uri,
            HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead,
            IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default)
        {
            this.method = method;
            this.uri = uri;
            this.completionOption = completionOption;
            // A null retry policy is replaced by one built with a constant-delay setting, so
            // RetryPolicy is set by every constructor.
            RetryPolicy = retryPolicy ?? (new RetryHttpRequestAsyncPolicy.Builder()).WithConstDelay(1, 0).Build();
            CancellationToken = cancellationToken;
            QueryParams = new Dictionary<string, string>();
            // By default requests ask for JSON and every request is logged at info level.
            AcceptJsonAsResponse = true;
            DetailedInfoLog = true;
            headersAddActions = new HashSet<Func<HttpRequestHeaders, bool>>();
            ValidationHandlerBuilder = new HttpOperationValidationHandlerBuilder();
        }

        /// <summary>
        /// Returns a new builder each time, so callers can edit the query without touching the
        /// stored uri.
        /// </summary>
        protected UriBuilder GetUriBuilder()
        {
            return new UriBuilder(uri);
        }

        protected bool DetailedInfoLog { get; set; }

        public TimeSpan? Timeout { get; set; }

        public string JwtToken { get; set; }

        public bool AcceptJsonAsResponse { get; set; }

        public ApiOperationResponseMetadata ResponseMetadata { get; private set; }

        public Dictionary<string, string> QueryParams { get; }

        protected HttpOperationValidationHandlerBuilder ValidationHandlerBuilder { get; }

        /// <summary>
        /// A null value is allowed, but an empty name throws ArgumentNullException. Reusing a name
        /// throws, because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void AppendQueryParam(string paramName, string paramValue)
        {
            if (string.IsNullOrEmpty(paramName))
                throw new ArgumentNullException(nameof(paramName));
            QueryParams.Add(paramName, paramValue);
        }

        /// <summary>
        /// Uses the round-trip "o" format under the invariant culture. A null value is stored as a
        /// null parameter value.
        /// </summary>
        public void AppendQueryParam(string paramName, DateTime? paramValue)
        {
            AppendQueryParam(paramName, paramValue?.ToString("o", CultureInfo.InvariantCulture));
        }

        public void AppendQueryParam(string paramName, int? paramValue)
        {
            AppendQueryParam(paramName, paramValue?.ToString(CultureInfo.InvariantCulture));
        }

        public void AppendQueryParam(string paramName, long? paramValue)
        {
            AppendQueryParam(paramName, paramValue?.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Serializes with fastJSON, using customParams only when they are given.
        /// </summary>
        public void SetJsonBody(object body, JSONParameters customParams = null)
        {
            string jsonString =
                (customParams != null ? JSON.ToJSON(body, customParams) : JSON.ToJSON(body));
            SetJsonBody(jsonString);
        }

        /// <summary>
        /// A null payload is sent as an empty JSON string inside the wrapper object.
        /// </summary>
        public void SetJsonPayloadBody(string payload)
        {
            // The payload is serialized as a JSON string, so quotes and backslashes inside it
            // are escaped.
            SetJsonBody("{\"payload\": " + JSON.ToJSON(payload ?? "") + "}");
        }

        public void SetJsonBody(string jsonString)
        {
            SetStringBody(jsonString, "application/json");
        }

        /// <summary>
        /// Replaces any string or JSON body set earlier.
        /// </summary>
        public void SetMultipartFormDataBody(string name, string content,
            Func<string, string> onCreationContentAction = null)
        {
            this.contentSetup = new MultipartFormDataContentSetup(name, content, onCreationContentAction);
        }

        /// <summary>
        /// The text is encoded as UTF-8 and labelled with the given media type.
        /// </summary>
        public void SetStringBody(string stringValue, string mediaType)
        {
            this.contentSetup =
                new ApiGatewayOperationStringContentSetup(stringValue, global::System.Text.Encoding.UTF8, mediaType);
        }

        /// <summary>
        /// Uses the same encoding as the query string. For example, {a:"1", b:"2"} becomes
        /// "a=1&amp;b=2".
        /// </summary>
        public void SetUrlFormBody(IDictionary<string, string> qParams)
        {
            SetStringBody(ConvertToQueryString(qParams), "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// A null response is reported as a 404 ApiWrongResponseException. Otherwise a handler
        /// chosen by status code validates the response and may throw.
        /// </summary>
        private async Task ValidateResponse(HttpResponseMessage response)
        {
            if (response == null)
                throw new ApiWrongResponseException("Request return empty response", HttpStatusCode.NotFound, null, null);
            await ValidationHandlerBuilder.Build(response.StatusCode).ValidateResponseAsync(response, CancellationToken);
        }

        /// <summary>
        /// Catch clauses are matched top to bottom, so the last one only sees types not listed
        /// above it. Network, cancellation and timeout errors are rethrown unchanged. API,
        /// validation and OAuth errors are logged as warnings, the response is disposed, and the
        /// error is rethrown. Anything else is wrapped in ApiException.
        /// </summary>
        private async Task<HttpResponseMessage> SendInternalAsync(
            Func<Task<HttpResponseMessage>> sendTaskCreateFnc)
        {
            HttpResponseMessage response = null;
            try
            {
                if (DetailedInfoLog)
                    Log.Info("Requesting API: {0}", GetRequestId());
                // The delegate either goes through a request queue or sends directly on a client,
                // depending on which SendAsync overload built it.
                response = await sendTaskCreateFnc();
                await ValidateResponse(response);
                if (Debug)
                    Log.Debug("API: " + GetRequestId() + " response: [" + response.StatusCode + "]");
                // On success the caller owns the response; SendAsync disposes it in its finally
                // block.
                return response;
            }
            catch (HttpRequestException ex)
            {
                if (Debug)
                    Log.Debug(ex, "API: " + GetRequestId() + " network disconnected error: " + ex.Message);
                throw;
            }
            catch (OperationCanceledException ex)
            {
                if (Debug)
                    Log.Debug(ex, "API: " + GetRequestId() + " operation cancelled.");
                throw;
            }
            catch (TimeoutException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " operation timeout.");
                throw;
            }
            catch (ApiWrongResponseException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " response validation error: " + ex.Message);
                response?.Dispose();
                throw;
            }
            catch (ApiGatewayValidationException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " response with validation error: " + ex.Error +
                             " and message: " + ex.Message);
                response?.Dispose();
                throw;
            }
            catch (ApiErrorException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " response with error: " + ex.Error + " and message: " +
                             ex.Message);
                response?.Dispose();
                throw;
            }
            catch (OAuth2InvalidClientException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " invalid client: " + ex.Message);
                response?.Dispose();
                throw;
            }
            catch (OAuth2InvalidGrantException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " invalid grant: " + ex.Message);
                response?.Dispose();
                throw;
            }
            catch (OAuth2ErrorException ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " oauth error: " + ex.Error);
                response?.Dispose();
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "API: " + GetRequestId() + " unknown error: " + ex.Message);
                response?.Dispose();
                throw new ApiException("Unknown network error.", ex);
            }
        }

        /// <summary>
        /// Keys and values are each URL-encoded and then joined with '&amp;'. An empty dictionary
        /// gives an empty string.
        /// </summary>
        protected string ConvertToQueryString(IDictionary<string, string> queryParams)
        {
            return string.Join("&", queryParams
                .Select(q => string.Format(
                    QueryTemplate, HttpUtils.UrlEncode(q.Key), HttpUtils.UrlEncode(q.Value))).ToArray());
        }

        /// <summary>
        /// When parameters exist, the UriBuilder.Query setter replaces any query already in uri
        /// instead of merging with it.
        /// </summary>
        private Uri GetFullUri()
        {
            if (QueryParams != null && QueryParams.Any())
            {
                UriBuilder uriBuilder = GetUriBuilder();
                uriBuilder.Query = "?" + ConvertToQueryString(QueryParams);
                return uriBuilder.Uri;
            }

            return uri;
        }

        /// <summary>
        /// Builds a new message on every call, including new content from contentSetup. This is why
        /// each retry can send a fresh request.
        /// </summary>
        protected HttpRequestMessage CreateRequest()
        {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(method, GetFullUri());
            if (AcceptJsonAsResponse)
                HttpUtils.AddRequestMessageHeaderAcceptJson(httpRequestMessage);
            // Applies Timeout, or DefaultTimeout (30 s) when Timeout is null.
            httpRequestMessage.SetTimeout(Timeout ?? DefaultTimeout);
            if (contentSetup != null)
                httpRequestMessage.Content = contentSetup.CreateHttpContent();
            if (JwtToken != null)
                httpRequestMessage.SetJwtToken(JwtToken);
            return httpRequestMessage;
        }

        public IRetryHttpRequestAsyncPolicy RetryPolicy { get; }

        /// <summary>
        /// Only the first token that is not None is kept. A token given to the constructor, or set
        /// earlier, makes later calls do nothing.
        /// </summary>
        public void SetCancellationToken(CancellationToken ct)
        {
            if (CancellationToken == CancellationToken.None)
                CancellationToken = ct;
        }

        /// <summary>
        /// Wraps a freshly built request with the stored completion option and the current
        /// cancellation token.
        /// </summary>
        public virtual IHttpRequestOperation CreateOperation()
        {
            return new HttpRequestOperation(CreateRequest(), completionOption: completionOption,
                cancellationToken: CancellationToken);
        }

        /// <summary>
        /// The bool each action returns is ignored here.
        /// </summary>
        protected void AddAllHeaders(IHttpRequestOperation op)
        {
            headersAddActions.ForEach(h => op.TryAddHeader(h));
        }

        /// <summary>
        /// The manager picks the queue and may set a cancellation token before the operation runs.
        /// </summary>
        public virtual async Task<T> SendAsync(HttpRequestManager requestManager, QueueId queueId)
        {
            return await SendAsync(() => requestManager.AddOperation(this, queueId));
        }

        /// <summary>
        /// When the policy asks for retries, each attempt calls CreateOperation again. A sent
        /// request message cannot be sent a second time, and HttpRequestOperation disposes it after
        /// sending.
        /// </summary>
        public async Task<T> SendAsync(HttpClient client)
        {
            return await SendAsync(() =>
            {
                if (RetryPolicy.IsNeed)
                    return RetryPolicy.SendRequest(async token => await CreateOperation().SendAsync(client),
                        CancellationToken);

                return CreateOperation().SendAsync(client);
            });
        }

        /// <summary>
        /// The response is disposed in every case. A parse failure becomes
        /// ApiWrongResponseException carrying the response's status code and the original
        /// exception.
        /// </summary>
        protected async Task<T> SendAsync(Func<Task<HttpResponseMessage>> sendTaskCreateFnc)
        {
            HttpResponseMessage response = await SendInternalAsync(sendTaskCreateFnc);
            try
            {
                try
                {
                    return await ParseResponseAsync(response);
                }
                catch (Exception ex)
                {
                    string message = "Cannot be parsed response for request: " + GetRequestId() + ", cause : " + ex.Message;
                    Log.Error(ex, message);
                    throw new ApiWrongResponseException(message, response.StatusCode, null, ex);
                }
            }
            finally
            {
                response?.Dispose();
            }
        }

        /// <summary>
        /// Saves the ETag and, when content exists, Last-Modified and Content-Length into
        /// ResponseMetadata, then deserializes the body with fastJSON. A null response leaves
        /// ResponseMetadata unchanged and returns default(T). A response without content returns
        /// default(T) with only the ETag recorded.
        /// </summary>
        protected virtual async Task<T> ParseResponseAsync(HttpResponseMessage response)
        {
            if (response != null)
            {
                ResponseMetadata = new ApiOperationResponseMetadata
                {
                    ETag = response.Headers?.ETag?.Tag
                };
                if (response.Content != null)
                {
                    ResponseMetadata.LastModified = response.Content.Headers?.LastModified;
                    ResponseMetadata.ContentSize = response.Content.Headers?.ContentLength;
                    return JSON.ToObject<T>(await response.Content.ReadAsStringAsync());
                }
            }

            return default(T);
        }

        /// <summary>
        /// Uses the base uri without query parameters, e.g. "GET " followed by the endpoint URI, so
        /// query values never appear in log lines.
        /// </summary>
        public string GetRequestId()
        {
            return string.Format("{0} {1}", method, uri);
        }
    }
}
