/*
 * Limits how many HTTP requests of one queue run at once. Each operation is wrapped in a handle,
 * enqueued, and waits on that handle's event, which Check sets when a running slot is free. The
 * running list is guarded by a lock, while waiting handles sit in a concurrent queue. Every finish
 * or failure removes the handle and calls Check again, so the next waiting handle starts.
 * Cancellation is tested before queueing, after release and after the response arrives, and a
 * cancelled token also wakes a waiting handle so it can throw.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http.RequestManager {
    public class HttpRequestQueue {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Per-operation trace logs need both the logger's debug level and the app setting.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugWebRequestManagerOperations;

        private readonly ConcurrentQueue<RequestOperationHandle> queue
            = new ConcurrentQueue<RequestOperationHandle>();

        private readonly List<RequestOperationHandle> runningRequests = new List<RequestOperationHandle>();

        public HttpRequestQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client) {
            QueueId = queueId;
            ConcurrentRequestLimit = concurrentRequestLimit;
            HttpClient = client;
        }

        public QueueId QueueId { get; }
        public int ConcurrentRequestLimit { get; }
        public HttpClient HttpClient { get; }

        /// <summary>
        /// When the retry policy applies, each attempt builds a new request operation and queues it
        /// on its own, so every retry waits for its own slot.
        /// </summary>
        public async Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation) {
            if (operation.RetryPolicy.IsNeed) {
                return await operation.RetryPolicy.SendRequest(
                    async _ => {
                        var op = operation.CreateOperation();
                        return await AddOperation(op);
                    }, CancellationToken.None);
            }

            return await AddOperation(operation.CreateOperation());
        }

        public async Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation) {
            var handle = new RequestOperationHandle(operation);
            try {
                CheckedOperationCancelled(operation);
                if (Debug) {
                    Log.Debug($"ENQUEUED (queue: {QueueId}): {operation.GetRequestId()}");
                }

                Enqueue(handle);

                // The wait ends either when Check sets the event or when the operation's token is
                // cancelled; the following check throws in the second case.
                await handle.DequeueEvent.WaitAsync().ConfigureAwait(false);
                CheckedOperationCancelled(operation);
                if (Debug) {
                    Log.Debug($"STARTED (queue: {QueueId}): {operation.GetRequestId()}");
                }

                var response = await operation.SendAsync(HttpClient).ConfigureAwait(false);
                CheckedOperationCancelled(operation);
                // Frees the slot and lets the next handle start before returning. The catch does
                // the same, so a failed or cancelled request gives up its slot, and Remove does
                // nothing for a handle that never started.
                RemoveAndCheck(handle);
                return response;
            } catch {
                RemoveAndCheck(handle);
                throw;
            }
        }

        private void RemoveAndCheck(RequestOperationHandle operation) {
            lock (runningRequests) {
                runningRequests.Remove(operation);
            }

            if (Debug) {
                Log.Debug($"FINISHED (queue: {QueueId}): {operation}");
            }

            Check();
        }

        private void Enqueue(RequestOperationHandle operation) {
            queue.Enqueue(operation);
            Check();
        }

        private void Check() {
            lock (runningRequests) {
                // With a limit of 2 and two requests running, nothing starts until RemoveAndCheck
                // frees one. With a limit of 0 or less, no handle is ever started.
                if (runningRequests.Count >= ConcurrentRequestLimit) {
                    return;
                }

                // Cancelled entries are dropped here without taking a slot, and the next live entry
                // is started instead; their own awaiting code throws once the token wakes it.
                RequestOperationHandle next;
                do {
                    if (!queue.TryDequeue(out next)) {
                        return;
                    }
                } while (next.Operation.IsCancelled);

                runningRequests.Add(next);
                next.DequeueEvent.Set();
            }
        }

        private void CheckedOperationCancelled(IRequestOperation operation) {
            if (operation.IsCancelled) {
                if (Debug) {
                    Log.Debug($"CANCELLED (queue: {QueueId}): {operation}");
                }

                throw new OperationCanceledException(operation.CancellationToken);
            }
        }

        private class RequestOperationHandle {
            public RequestOperationHandle(IRequestOperation operation) {
                Operation = operation;
                DequeueEvent = new AsyncManualResetEvent(false);
                // Registering Set on the token lets cancellation wake a handle that is still
                // waiting in the queue.
                operation.CancellationToken.Register(DequeueEvent.Set);
            }

            public AsyncManualResetEvent DequeueEvent { get; }

            public IRequestOperation Operation { get; }
        }
    }
}
