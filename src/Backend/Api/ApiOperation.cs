using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// One call of the app's API: a method and a path below the API address, parameters (in the
    /// query string for GET and DELETE, as a form body otherwise), and the parsing of the JSON
    /// answer into <typeparamref name="T"/>. An answer that is an object goes to
    /// ParseResultObject, an array to ParseResultArray. A failed call throws one of the API
    /// exceptions, or, when the caller asks not to throw, is logged and yields default(T).
    /// </summary>
    public abstract class ApiOperation<T>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected readonly ApiManager apiManager;

        private readonly IRetryHttpRequestAsyncPolicy retryPolicy;

        /// <summary>
        /// Time the call may take; null means the HTTP client's default.
        /// </summary>
        private readonly TimeSpan? operationTimeout;

        protected ApiOperation(ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
        {
            this.apiManager = apiManager ?? IoC.Get<ApiManager>();
            this.retryPolicy = retryPolicy;
        }

        protected ApiOperation(TimeSpan operationTimeout, ApiManager apiManager = null) : this(apiManager)
        {
            this.operationTimeout = operationTimeout;
        }

        /// <summary>
        /// Path of the call below the API address.
        /// </summary>
        protected abstract string Uri { get; }

        protected virtual HttpMethod HttpMethod => HttpMethod.Get;

        /// <summary>
        /// The error the API answered with, once a call has failed with one.
        /// </summary>
        protected ApiError Error { get; private set; }

        protected virtual void SetUpParameters(IDictionary<string, string> p)
        {
        }

        /// <summary>
        /// Sends the call; with throwException false a failure is logged and default(T) returned
        /// (a cancellation is still thrown).
        /// </summary>
        public Task<T> SendAsync(bool throwException = true)
        {
            return SendAsync(CancellationToken.None, throwException);
        }

        public async Task<T> SendAsync(CancellationToken token, bool throwException = true)
        {
            try
            {
                return await SendInternalAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception e) when (!throwException)
            {
                Log.Warn(e, $"API {HttpMethod} {Uri} failed: {e.Message}");
                return default;
            }
        }

        /// <summary>
        /// Parses the answer; a null answer gives default(T).
        /// </summary>
        protected virtual T ParseResult(object obj)
        {
            switch (obj)
            {
                case null:
                    return default;
                case IDictionary<string, object> json:
                    return ParseResultObject(json);
                case IList<object> array:
                    return ParseResultArray(array);
                default:
                    throw new ApiWrongResponseException($"Unexpected answer of {Uri}: {obj}", HttpStatusCode.OK);
            }
        }

        protected virtual T ParseResultObject(IDictionary<string, object> json)
        {
            throw new ApiWrongResponseException($"{Uri} does not expect an object", HttpStatusCode.OK);
        }

        protected virtual T ParseResultArray(IList<object> json)
        {
            throw new ApiWrongResponseException($"{Uri} does not expect an array", HttpStatusCode.OK);
        }

        /// <summary>
        /// The exception thrown for an error answer.
        /// </summary>
        protected virtual ApiErrorException GetSpecificException(ApiError error)
        {
            return new ApiErrorException(error);
        }

        /// <summary>
        /// An ignored error ends the call without an exception, yielding <see cref="IgnoredErrorResult"/>.
        /// </summary>
        protected virtual bool IsErrorIgnored(ApiError error)
        {
            return false;
        }

        protected virtual T IgnoredErrorResult => default;

        /// <summary>
        /// Turns a successful answer's body into the result.
        /// </summary>
        protected virtual T ParseBody(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return ParseResult(null);
            }
            object json;
            try
            {
                json = fastJSON.JSON.Parse(body);
            }
            catch (Exception e)
            {
                throw new ApiWrongResponseException($"Answer of {Uri} is not JSON", HttpStatusCode.OK, body, e);
            }
            return ParseResult(json);
        }

        private async Task<T> SendInternalAsync(CancellationToken token)
        {
            HttpResponseMessage response;
            try
            {
                if (retryPolicy != null && retryPolicy.IsNeed)
                {
                    response = await retryPolicy.SendRequest(ct => apiManager.SendAsync(CreateRequest(), ct), token)
                        .ConfigureAwait(false);
                }
                else
                {
                    response = await apiManager.SendAsync(CreateRequest(), token).ConfigureAwait(false);
                }
            }
            catch (HttpRequestException e)
            {
                throw new ApiNetworkException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ApiNetworkException("API request timed out", e);
            }

            using (response)
            {
                var body = response.Content == null
                    ? null
                    : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        return ParseBody(body);
                    }
                    catch (Exception e) when (!(e is ApiException))
                    {
                        // An answer the operation cannot read is a wrong response, like an
                        // unparsable body.
                        throw new ApiWrongResponseException($"Answer of {Uri} cannot be parsed: {e.Message}", response.StatusCode, body, e);
                    }
                }
                Error = ParseError(body);
                if (Error == null)
                {
                    throw new ApiWrongResponseException($"API {HttpMethod} {Uri} failed with {(int)response.StatusCode}",
                        response.StatusCode, body);
                }
                if (IsErrorIgnored(Error))
                {
                    return IgnoredErrorResult;
                }
                throw GetSpecificException(Error);
            }
        }

        private static ApiError ParseError(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }
            try
            {
                var json = fastJSON.JSON.Parse(body) as IDictionary<string, object>;
                if (json == null || !json.ContainsKey("code"))
                {
                    return null;
                }
                return new ApiError
                {
                    Code = JsonConvertor.GetInt(json, "code"),
                    Message = JsonConvertor.GetString(json, "message")
                };
            }
            catch (Exception e)
            {
                Log.Warn(e, "API error answer is not JSON: " + StringUtils.SubstringMax(body, 1000));
                return null;
            }
        }

        private HttpRequestMessage CreateRequest()
        {
            var parameters = new Dictionary<string, string>();
            SetUpParameters(parameters);
            var query = string.Join("&", parameters.Select(p => HttpUtils.UrlEncode(p.Key) + "=" + HttpUtils.UrlEncode(p.Value)));
            var uri = HttpUtils.CreateEndpointUri(apiManager.Config.ServerUri, Uri);
            var sendsBody = HttpMethod == HttpMethod.Post || HttpMethod == HttpMethod.Put;
            if (!sendsBody && query.Length > 0)
            {
                uri = new System.Uri(uri + "?" + query);
            }
            var request = new HttpRequestMessage(HttpMethod, uri);
            if (sendsBody)
            {
                request.Content = new StringContent(query, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            HttpUtils.AddRequestMessageHeaderAcceptJson(request);
            if (operationTimeout.HasValue)
            {
                request.SetTimeout(operationTimeout);
            }
            return request;
        }
    }

    /// <summary>
    /// An API call whose answer is only success: true when it went through, false when it failed
    /// with an error the operation ignores.
    /// </summary>
    public abstract class ApiOperation : ApiOperation<bool>
    {
        protected ApiOperation(ApiManager apiManager = null, IRetryHttpRequestAsyncPolicy retryPolicy = null)
            : base(apiManager, retryPolicy)
        {
        }

        protected override bool ParseBody(string body)
        {
            return true;
        }
    }
}
