// Stand-in for BestHTTP's HTTPRequest: the address and headers of one request, which an
// authentication provider prepares before the hub connection sends it over System.Net.Http.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    /// <summary>
    /// One outgoing request: its address (changeable before sending) and its headers.
    /// </summary>
    public class HTTPRequest
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HTTPRequest(Uri uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The address the request goes to.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// The address in use now; with no redirect this is Uri.
        /// </summary>
        public Uri CurrentUri => Uri;

        /// <summary>
        /// The headers set so far, sent with the request.
        /// </summary>
        public IReadOnlyDictionary<string, string> Headers => headers;

        /// <summary>
        /// Sets a header, replacing an earlier value of the same name.
        /// </summary>
        public void SetHeader(string name, string value)
        {
            headers[name] = value;
        }
    }
}
