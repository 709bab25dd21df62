/*
 * Keeps an in-memory table mapping route ids to HLS stream URLs, parsed from a JSON list fetched
 * through MediaCache, and answers per-route lookups gated by the VideoPlayerWithHLS feature flag.
 * Init gets the feature manager, subscribes to MediaCache.ItemRefreshed and does the first load.
 * Later loads come from Reload or from refresh events for the same URL. Every load goes through
 * LoadListFromData, which replaces the whole list only when parsing succeeds. Dispose removes the
 * subscription, so a later Init subscribes again.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using PeldaRia.Logging;
using Caliburn.Micro;
using fastJSON;

namespace Sydenor.Assets.Scripts.Backend.Route.Video
{
    public class RouteHLSVideoManager : System.IDisposable
    {
        private readonly ILogger log = SydenorLogger.GetLogger();

        public bool Initialized { get; private set; } = false;

        private FeatureManager featureManager;

        private const string HLSDefinitionFile = "https://cdn.videoroutes.example/routes/hlsRoutesList.json";

        /// <summary>
        /// Stays null until the first successful parse, and both lookups treat null as having no
        /// HLS routes.
        /// </summary>
        private List<RouteHLSVideoDefinition> hlsRoutes = null;

        public void Init()
        {
            if (Initialized)
                return;

            if(featureManager == null)
                featureManager = IoC.Get<FeatureManager>();

            log.Info("HLS Player active, going to refresh HLS supported routes list");
            
            // Subscribing before the first load means a refresh of the list raised from this point
            // on also updates it.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
            
            LoadListFromData(MediaCache.Get(HLSDefinitionFile));
            Initialized = true;
        }

        public void Reload()
        {
            if (!Initialized)
            {
                Init();
                // Init has already loaded the list, so returning here avoids loading it twice.
                return;
            }
            
            LoadListFromData(MediaCache.Get(HLSDefinitionFile));
        }
        
        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            if (e.Url == HLSDefinitionFile)
            {
                LoadListFromData(e.Data);
            }
        }

        private void LoadListFromData(byte[] fileData)
        {
            // Empty or missing data leaves the current list in place rather than clearing it.
            if (fileData == null || fileData.Length == 0)
                return;

            try
            {
                // If ToObject throws, the assignment does not happen and the previous list, or
                // null, stays in use.
                hlsRoutes = JSON.ToObject<List<RouteHLSVideoDefinition>>(System.Text.Encoding.UTF8.GetString(fileData));
                log.Info($"HLS routes list refreshed count: {hlsRoutes.Count}");
            }
            catch (System.Exception)
            {
                log.Warn("Loading of HLS defintion file has failed");
            }
        }

        public string GetRouteHlsFileUrl(int routeId)
        {
            if (hlsRoutes == null)
                return null;
            
            // check if we are allowed to use HLS at all. 
            if (!featureManager.HasFlag(FeatureFlag.VideoPlayerWithHLS))
                return null;
            
            // With duplicate route ids, the first entry in the JSON order wins.
            var r = hlsRoutes.FirstOrDefault(x => x.RouteId == routeId);
            if (r != null)
            {
                return r.Url;
            }

            return null;
        }

        public bool IsHlsSupportedForRoute(int routeId)
        {
            // check if we are allowed to use HLS at all. 
            if (!featureManager.HasFlag(FeatureFlag.VideoPlayerWithHLS))
                return false;
            
            // check if we have initial HLS file loaded
            if (hlsRoutes == null) 
                return false;
            
            
            var r = hlsRoutes.Any(x => x.RouteId == routeId);
            if (r) 
                return true;

            return false;
        }

        private class RouteHLSVideoDefinition
        {
            public int RouteId;
            public string Url;
        }

        /// <summary>
        /// Unsubscribes only when Init has run, and keeps the loaded list.
        /// </summary>
        public void Dispose()
        {
            if (Initialized)
            {
                MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
                Initialized = false;
            }
        }
    }
}
