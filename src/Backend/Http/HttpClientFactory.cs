using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Creates the app's HTTP clients: each sends through a <see cref="TimeoutHandler"/> (so a
    /// request's own timeout applies), an optional extra handler in front of it, and optionally
    /// with the app's User-Agent. Disposing the factory disposes every client it made.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private readonly List<HttpClient> clients = new List<HttpClient>();
        private readonly object sync = new object();

        public HttpClient Create(DelegatingHandler extraHandler = null)
        {
            HttpMessageHandler handler = new TimeoutHandler(new HttpClientHandler());
            if (extraHandler != null)
            {
                extraHandler.InnerHandler = handler;
                handler = extraHandler;
            }
            // The timeout handler applies per-request timeouts, so the client's own one is off.
            var client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
            lock (sync)
            {
                clients.Add(client);
            }
            return client;
        }

        public HttpClient CreateWithUA(DelegatingHandler extraHandler = null)
        {
            var client = Create(extraHandler);
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", UserAgentProvider.UserAgent);
            return client;
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (var client in clients)
                {
                    client.Dispose();
                }
                clients.Clear();
            }
        }
    }
}
