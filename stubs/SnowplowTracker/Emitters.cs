// Stand-in for SnowplowTracker.Emitters: sends stored events to the collector endpoint in
// batches (POST to /com.snowplowanalytics.snowplow/tp2) from a background task, deleting them
// from the store only once the collector has answered with success.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SnowplowTracker.Enums;
using SnowplowTracker.Payloads;
using SnowplowTracker.Storage;
using SnowplowMethod = SnowplowTracker.Enums.HttpMethod;

namespace SnowplowTracker.Emitters
{
    /// <summary>
    /// Takes tracked events and sends them on.
    /// </summary>
    public interface IEmitter
    {
        void Add(TrackerPayload payload);

        void Start();

        void Stop();
    }

    /// <summary>
    /// Stores each event and sends batches of at most sendLimit events, each request body at
    /// most byteLimitPost bytes. Events the collector did not take stay stored and are tried
    /// again later.
    /// </summary>
    public class AsyncEmitter : IEmitter
    {
        private const string PayloadDataSchema = "iglu:com.snowplowanalytics.snowplow/payload_data/jsonschema/1-0-4";
        private static readonly TimeSpan IdleWait = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan RetryWait = TimeSpan.FromSeconds(30);
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly Uri collectorUri;
        private readonly int sendLimit;
        private readonly long byteLimitPost;
        private readonly IStore store;
        private readonly SemaphoreSlim added = new SemaphoreSlim(0);
        private CancellationTokenSource running;

        public AsyncEmitter(string endpoint, HttpProtocol protocol, SnowplowMethod method, int sendLimit, long byteLimitGet, long byteLimitPost, IStore store)
        {
            // Only POST is accepted here, and byteLimitGet is never used; the Snowplow emitter can
            // also send events one by one with GET, where that limit applies.
            if (method != SnowplowMethod.POST)
            {
                throw new ArgumentException("Events are sent with POST.", nameof(method));
            }

            string baseUri = endpoint.Contains("://") ? endpoint : (protocol == HttpProtocol.HTTPS ? "https://" : "http://") + endpoint;
            collectorUri = new Uri(baseUri.TrimEnd('/') + "/com.snowplowanalytics.snowplow/tp2");
            this.sendLimit = sendLimit;
            this.byteLimitPost = byteLimitPost;
            this.store = store;
        }

        public void Add(TrackerPayload payload)
        {
            store.AddEvent(payload);
            added.Release();
        }

        public void Start()
        {
            if (running != null)
            {
                return;
            }

            running = new CancellationTokenSource();
            CancellationToken token = running.Token;
            Task.Run(() => RunAsync(token));
        }

        public void Stop()
        {
            running?.Cancel();
            running = null;
        }

        private async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    List<KeyValuePair<Guid, TrackerPayload>> batch = store.GetEvents(sendLimit);
                    if (batch.Count == 0)
                    {
                        await added.WaitAsync(IdleWait, token);
                        continue;
                    }

                    if (!await SendAsync(batch, token))
                    {
                        await Task.Delay(RetryWait, token);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sends the batch in requests that fit the byte limit; returns false if any failed.
        /// </summary>
        private async Task<bool> SendAsync(List<KeyValuePair<Guid, TrackerPayload>> batch, CancellationToken token)
        {
            bool allSent = true;
            var part = new List<KeyValuePair<Guid, TrackerPayload>>();
            long size = 0;
            foreach (KeyValuePair<Guid, TrackerPayload> item in batch)
            {
                long itemSize = Encoding.UTF8.GetByteCount(item.Value.ToString());
                if (part.Count > 0 && size + itemSize > byteLimitPost)
                {
                    allSent &= await PostAsync(part, token);
                    part = new List<KeyValuePair<Guid, TrackerPayload>>();
                    size = 0;
                }

                part.Add(item);
                size += itemSize;
            }

            if (part.Count > 0)
            {
                allSent &= await PostAsync(part, token);
            }

            return allSent;
        }

        private async Task<bool> PostAsync(List<KeyValuePair<Guid, TrackerPayload>> events, CancellationToken token)
        {
            string sent = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
            List<Dictionary<string, string>> data = events.Select(e =>
            {
                Dictionary<string, string> fields = e.Value.GetDictionary();
                fields["stm"] = sent;
                return fields;
            }).ToList();
            string body = new SelfDescribingJson(PayloadDataSchema, data).ToString();
            try
            {
                using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await Client.PostAsync(collectorUri, content, token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
                    }
                }
            }
            catch (HttpRequestException)
            {
                return false;
            }
            catch (TaskCanceledException) when (!token.IsCancellationRequested)
            {
                return false;
            }

            store.DeleteEvents(events.Select(e => e.Key));
            return true;
        }
    }
}
