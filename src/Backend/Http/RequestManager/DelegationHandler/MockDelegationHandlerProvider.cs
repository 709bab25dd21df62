/*
 * Maps each queue to its mocked message handler, copying the given dictionary so later changes to
 * it do not affect lookups.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Sydenor.Backend.Http.RequestManager.DelegationHandler {
    public class MockDelegationHandlerProvider : IDelegationHandlerProvider {
        private readonly Dictionary<QueueId, MockDelegationHandler> mapper;

        public MockDelegationHandlerProvider(Dictionary<QueueId, MockDelegationHandler> handlers) {
            if (handlers == null) {
                throw new ArgumentNullException(nameof(handlers));
            }

            mapper = new Dictionary<QueueId, MockDelegationHandler>(handlers);
        }

        public DelegatingHandler HandlerForRequestQueue(QueueId queue) {
            // Queues without an entry yield null.
            return mapper.GetValueOrDefault(queue);
        }
    }
}
