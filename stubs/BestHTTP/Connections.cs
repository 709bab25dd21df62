// Stand-in for BestHTTP.Connections: tells which protocol an address's scheme asks for.
using System;

namespace BestHTTP.Connections
{
    /// <summary>
    /// The protocols a request can go over.
    /// </summary>
    public enum SupportedProtocols
    {
        HTTP,
        WebSocket
    }

    /// <summary>
    /// Picks the protocol from an address's scheme.
    /// </summary>
    public static class HTTPProtocolFactory
    {
        /// <summary>
        /// ws and wss addresses are WebSocket; every other scheme is HTTP.
        /// </summary>
        public static SupportedProtocols GetProtocolFromUri(Uri uri)
        {
            string scheme = uri.Scheme.ToLowerInvariant();
            return scheme == "ws" || scheme == "wss" ? SupportedProtocols.WebSocket : SupportedProtocols.HTTP;
        }
    }
}
