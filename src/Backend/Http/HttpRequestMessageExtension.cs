using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Per-request settings kept on the request message itself: its timeout and its JWT, and a
    /// copy for sending a request again.
    /// </summary>
    public static class HttpRequestMessageExtension
    {
        private static readonly HttpRequestOptionsKey<TimeSpan?> TimeoutKey = new HttpRequestOptionsKey<TimeSpan?>("RequestTimeout");

        /// <summary>
        /// Sets the timeout <see cref="TimeoutHandler"/> applies to this request; null means the
        /// handler's default.
        /// </summary>
        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            request.Options.Set(TimeoutKey, timeout);
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            return request.Options.TryGetValue(TimeoutKey, out var timeout) ? timeout : null;
        }

        /// <summary>
        /// Authorizes the request with the token as a bearer token.
        /// </summary>
        public static void SetJwtToken(this HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Copies method, address, version, headers, options and body into a new message; a sent
        /// message cannot be sent again, its copy can.
        /// </summary>
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Version = request.Version
            };
            foreach (var header in request.Headers)
            {
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            foreach (KeyValuePair<string, object> option in request.Options)
            {
                ((IDictionary<string, object>)clone.Options)[option.Key] = option.Value;
            }
            if (request.Content != null)
            {
                var body = new MemoryStream();
                await request.Content.CopyToAsync(body).ConfigureAwait(false);
                body.Position = 0;
                clone.Content = new StreamContent(body);
                foreach (var header in request.Content.Headers)
                {
                    clone.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return clone;
        }
    }
}
