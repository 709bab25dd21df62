/*
 * Base for GraphQL calls: each subclass sends a POST to the configured GraphQL endpoint and only
 * turns the reply's "data" object into a T. ParseResponseAsync reads the body, parses it with
 * fastJSON and passes "data" to ParseResultObject. A malformed body is logged and yields
 * default(T), while a failure in the subclass's parsing is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;
using NLog;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Api.GraphQL
{
    public abstract class BaseGraphQLOperation<T> : BaseHttpApiOperation<T>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        protected BaseGraphQLOperation(HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead, IRetryHttpRequestAsyncPolicy retryPolicy = null, CancellationToken cancellationToken = default(CancellationToken))
            : base(HttpMethod.Post, new Uri(AppConfig.GraphQLEndpoint), string.Empty, completionOption, retryPolicy, cancellationToken) {
            // Every subclass gets a ten-second limit and a JSON Accept preference unless its own
            // constructor resets them.
            Timeout = TimeSpan.FromSeconds(10);
            AcceptJsonAsResponse = true;
        }

        protected override async Task<T> ParseResponseAsync(HttpResponseMessage response)
        {
            var body = await response.Content
               .ReadAsStringAsync()
               .ConfigureAwait(false);
            IDictionary<string, object> result;
            try
            {
	            // A body that is not a JSON object, or has no "data" key, fails a cast or the
	            // lookup here and lands in the catch below.
	            result = (IDictionary<string, object>)JSON.Parse(body);
                result = (IDictionary<string, object>)result["data"];
            }
            catch (Exception e)
            {
                Log.Warn(e, $"GraphQL does not a JSON response: [{response.StatusCode}] {body.SubstringMax(1000)}");
                return default(T);
            }

            try
            {
                return ParseResultObject(result);
            }
            catch (Exception e)
            {
                Log.Warn(e, "GraphQL JSON response has not been parsed."+ body.SubstringMax(1000));
                throw;
            }
        }


        /// <summary>
        /// Receives the "data" object, which is null when the reply holds "data": null.
        /// </summary>
        protected abstract T ParseResultObject(IDictionary<string, object> json);

    }
}
