using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Common.Misc.CustomerCare;
using Sydenor.Backend.Common.Misc.GeoIp;
using Sydenor.Backend.Event;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Common.Misc
{
    /// <summary>
    /// App-wide data from the API that belongs to no user: the country of the device's IP, the
    /// customer care contact (kept a day) and event images. Stored copies are served first.
    /// </summary>
    public class MiscApiManager : IRefreshable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan CustomerCareValidity = TimeSpan.FromDays(1);

        private readonly HttpRequestManager requestManager;
        private readonly MiscDao dao;

        public MiscApiManager(HttpRequestManager requestManager, MiscDao dao)
        {
            this.requestManager = requestManager;
            this.dao = dao;
        }

        /// <summary>
        /// Fetches the customer care contact again once the stored one is older than a day.
        /// </summary>
        public async Task RefreshAsync()
        {
            GetCustomerCareContact(out var expired);
            if (!expired)
            {
                return;
            }
            try
            {
                await GetCustomerCareContactAsync();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Customer care contact cannot be refreshed");
            }
        }

        public Task<GeoIpData> GetGeoIpData(CancellationToken token)
        {
            return new GatewayGet<GeoIpData>("/geoip", token).SendAsync(requestManager, QueueId.ServiceRequests);
        }

        /// <summary>
        /// The stored contact, or null; expired tells whether it is older than a day (or missing).
        /// </summary>
        public CustomerCareContactData GetCustomerCareContact(out bool expired)
        {
            var contact = dao.LoadCustomerCareContact();
            expired = contact == null || DateTime.UtcNow - contact.FetchedUtc > CustomerCareValidity;
            return contact;
        }

        public async Task<CustomerCareContactData> GetCustomerCareContactAsync()
        {
            var contact = await new GatewayGet<CustomerCareContactData>("/customer-care/contact", CancellationToken.None)
                .SendAsync(requestManager, QueueId.ServiceRequests);
            if (contact != null)
            {
                contact.FetchedUtc = DateTime.UtcNow;
                dao.SaveCustomerCareContact(contact);
            }
            return contact;
        }

        /// <summary>
        /// The event's image URL as known on the device (isCached true), else its default place on
        /// the CDN (isCached false).
        /// </summary>
        public string GetEventImageUrl(int eventId, EventType type, out bool isCached)
        {
            isCached = dao.LoadEventImages().TryGetValue(ImageKey(eventId, type), out var url);
            return isCached ? url : AppConfig.ResolveCdnUri($"events/{ImageKey(eventId, type)}.jpg").ToString();
        }

        /// <summary>
        /// Asks the API for the event's image URL and stores it; on failure the known URL is kept.
        /// </summary>
        public async Task<string> GetEventImageUrlAsync(int eventId, EventType type, CancellationToken token)
        {
            var key = ImageKey(eventId, type);
            try
            {
                var image = await new GatewayGet<EventImageData>($"/events/{key}/image", token)
                    .SendAsync(requestManager, QueueId.ServiceRequests);
                if (!string.IsNullOrEmpty(image?.Url))
                {
                    var images = dao.LoadEventImages();
                    images[key] = image.Url;
                    dao.SaveEventImages(images);
                    return image.Url;
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Log.Warn(e, $"Image of event {key} cannot be loaded");
            }
            return GetEventImageUrl(eventId, type, out _);
        }

        private static string ImageKey(int eventId, EventType type)
        {
            return type.ToString().ToLowerInvariant() + "/" + eventId;
        }

        /// <summary>
        /// A public GET of the API gateway.
        /// </summary>
        private class GatewayGet<T> : BaseApiGatewayOperation<T>
        {
            public GatewayGet(string path, CancellationToken token)
                : base(HttpMethod.Get, path, cancellationToken: token)
            {
            }
        }

        private class EventImageData
        {
            [DataMember(Name = "url")]
            public string Url { get; set; }
        }
    }
}
