/*
 * Probes the API host with an HTTP HEAD request sent through the shared request manager's network
 * checking queue, and times it with a stopwatch. Every outcome, including any exception, is turned
 * into a CheckAttemptResult, so callers get a result instead of an error. A timeout maps to
 * Timeout, any other exception maps to Fail, and a response is judged only by whether its status
 * code is below 500.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.NetworkChecking.Services
{
    [UsedImplicitly]
    public class HeadHttpRequestApiCheckingService : IApiCheckingService
    {
        private readonly HttpRequestManager httpRequestManager;

        public HeadHttpRequestApiCheckingService()
        {
            httpRequestManager = IoC.Get<HttpRequestManager>();
        }

        public async Task<CheckAttemptResult> CheckAsync(Uri serviceUri, TimeSpan timeout, CancellationToken token = default)
        {
            // The stopwatch starts before the request is built, so the elapsed time includes any
            // wait in the request queue.
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Head, serviceUri);
                request.SetTimeout(timeout);
                
                // The operation completes as soon as headers arrive. A HEAD response has no body
                // to wait for.
                var operation = new HttpRequestOperation(request, HttpCompletionOption.ResponseHeadersRead, token);
                using var response = await httpRequestManager
                    .AddOperation(operation, QueueId.NetworkChecking);
                
                sw.Stop();
                return new CheckAttemptResult
                {
                    Status =  ConvertStatus(response.StatusCode),
                    RoundtripTime = sw.ElapsedMilliseconds
                };
            }
            catch (TimeoutException)
            {
                sw.Stop();
                return new CheckAttemptResult
                {
                    Status = CheckAttemptResultType.Timeout,
                    RoundtripTime = sw.ElapsedMilliseconds
                };
            }
            catch (Exception)
            {
                sw.Stop();
                return new CheckAttemptResult
                {
                    Status = CheckAttemptResultType.Fail,
                    RoundtripTime = sw.ElapsedMilliseconds
                }; 
            }
        }

        /// <summary>
        /// Any answer below 500 counts as reachable, because the server responded. For example, 404
        /// gives Success and 503 gives Fail.
        /// </summary>
        private static CheckAttemptResultType ConvertStatus(HttpStatusCode responseStatusCode) =>
            responseStatusCode >= HttpStatusCode.InternalServerError 
                ? CheckAttemptResultType.Fail
                : CheckAttemptResultType.Success;
    }
}
