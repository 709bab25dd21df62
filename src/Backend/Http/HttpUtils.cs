using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Small helpers for building and logging HTTP requests.
    /// </summary>
    public static class HttpUtils
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger(typeof(HttpUtils));

        /// <summary>
        /// Joins a host and a path with exactly one slash between them, e.g. "https://a.b/api/" and
        /// "/user" give "https://a.b/api/user"; the host's own path is kept.
        /// </summary>
        public static Uri CreateEndpointUri(Uri endpointHost, string endpointPath)
        {
            var host = endpointHost.AbsoluteUri.TrimEnd('/');
            if (string.IsNullOrEmpty(endpointPath))
            {
                return new Uri(host);
            }
            return new Uri(host + "/" + endpointPath.TrimStart('/'));
        }

        /// <summary>
        /// Percent-encodes a value for a query string or form body; null gives an empty string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        public static void AddRequestMessageHeaderAcceptJson(HttpRequestMessage request)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Logs the request line and headers as they go on the wire; the body is left out, since
        /// reading it could consume a stream that is not buffered.
        /// </summary>
        public static void LogAsRawString(HttpRequestMessage request)
        {
            var builder = new StringBuilder();
            builder.Append(request.Method).Append(' ').Append(request.RequestUri).Append(" HTTP/").Append(request.Version).AppendLine();
            foreach (var header in request.Headers)
            {
                builder.Append(header.Key).Append(": ").AppendLine(string.Join(", ", header.Value));
            }
            if (request.Content != null)
            {
                foreach (var header in request.Content.Headers)
                {
                    builder.Append(header.Key).Append(": ").AppendLine(string.Join(", ", header.Value));
                }
            }
            Log.Info(builder.ToString());
        }
    }
}
