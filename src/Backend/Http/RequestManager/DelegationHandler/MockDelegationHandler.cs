/*
 * A message handler that answers requests from mocked response generators instead of the network.
 * The first generator whose ShouldMockRequest accepts the request produces the response after a
 * simulated delay. Requests that no generator claims go on to the inner handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler
{
    public sealed class MockDelegationHandler : DelegatingHandler
    {
        public MockDelegationHandler(IEnumerable<IMockedResponseGenerator> generators, TimeSpan? simulatedAsyncDelay = null)
        {
            MockGenerators = generators ?? throw new ArgumentNullException(nameof(generators));
            // The delay defaults to 500 ms when none is given.
            SimulatedAsyncDelay = simulatedAsyncDelay ?? TimeSpan.FromMilliseconds(500);
        }

        private IEnumerable<IMockedResponseGenerator> MockGenerators { get; }
        private TimeSpan SimulatedAsyncDelay { get; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IMockedResponseGenerator generator = MockGenerators.FirstOrDefault(g => g.ShouldMockRequest(request));
            if (generator != null)
            {
                // Cancellation during or after the delay throws before any response is generated.
                await Task.Delay(SimulatedAsyncDelay, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                return generator.GenerateResponse(request);
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
