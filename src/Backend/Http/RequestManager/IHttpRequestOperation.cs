/*
 * Represents one runnable HTTP request that is sent through a caller-supplied HttpClient, can pass
 * its response to a delegate, and can hold a token container.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    public interface IHttpRequestOperation : IRequestOperation
    {
        Func<HttpResponseMessage, Task> ResponseDelegate { get; set; }

        Task<HttpResponseMessage> SendAsync(HttpClient httpClient);

        string GetRequestId();

        /// <summary>
        /// Headers are added through a callback that returns bool, so the caller learns whether the
        /// addition succeeded.
        /// </summary>
        bool TryAddHeader(Func<HttpRequestHeaders, bool> addAction);

        IOAuthTokenContainer TokenContainer { get; set; }
    }
}
