/*
 * Keeps AR content in on-disk caches and fills in AR data from them, with five separate
 * FileUrlCache instances, each in its own folder under the large data directory: route AR files,
 * panorama textures, model files, omni-mode panoramas and omni-mode chunk segments. The main path
 * is LoadARData. It parses an AR file, downloads every panorama and points each one at its local
 * file, then downloads the custom models and records them in a shared URL-to-file map. That map is
 * the one piece of state read from another thread, through GetCustomModelFilePath, and both sides
 * lock the map itself. Init calls Load on every cache, and the two Clear methods trim or empty
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.AR;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.AR {
    [UsedImplicitly]
    public class ARManager : ICachedData {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// How long the model download wait in LoadModels may go without any new download finishing
        /// before it stops waiting for the rest.
        /// </summary>
        private const int LoadModelsIdleTimeoutSeconds = 10;

        private static string DataDir => AppConfig.LargeDataDir;
        private bool IsWinOrMacOS => buildConfig.IsOsx || buildConfig.IsWin;

        /// <summary>
        /// Windows and macOS count as desktop and get the larger limits; any other platform gets
        /// the mobile ones, for example 50 instead of 200 model files.
        /// </summary>
        private int ARModelsCachedFilesCount => IsWinOrMacOS ? MaxARModelsCachedFilesDesktop : MaxARModelsCachedFilesMobile;
        private int ARPanoramaCachedFilesCount => IsWinOrMacOS ? MaxPanoramaCachedFilesDesktop : MaxPanoramaCachedFilesMobile;
        private int AROmniModeSegmentsCachedFilesCount => IsWinOrMacOS ? MaxChunkSegmentsCachedFilesDesktop : MaxChunkSegmentsFilesMobile;
        private const int MaxPanoramaCachedFilesDesktop = 40;
        private const int MaxPanoramaCachedFilesMobile = 10;
        private const int MaxARModelsCachedFilesDesktop = 200; // models + icons
        private const int MaxARModelsCachedFilesMobile = 50;
        private const int MaxChunkSegmentsCachedFilesDesktop = 500 * 4; // each segment has 4 chunks
        private const int MaxChunkSegmentsFilesMobile = 125 * 4; // each segment has 4 chunks

        private readonly FileUrlCache cache;
        private readonly FileUrlCache cacheModels;
        private readonly FileUrlCache cachePanoramas;
        /// <summary>
        /// Maps a platform-suffixed model URL to its local file. LoadModels writes it and
        /// GetCustomModelFilePath reads it, each under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, string> loadedCustomModels = new Dictionary<string, string>();
        private readonly FileUrlCache cacheOmniModePanoramas;
        private readonly FileUrlCache cacheOmniModeChunks;
        private readonly IBuildConfig buildConfig;

        /// <summary>
        /// Only the general "ar" cache gets a retry policy, four attempts with linear delay; the
        /// other four caches are built without one.
        /// </summary>
        public ARManager(IBuildConfig buildConfig) {
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));
            var dataDir = DataDir;
            var cacheDir = Path.Combine(dataDir, "ar");
            var retry = new DownloaderRetryPolicy(4, DownloaderRetryPolicy.LinearDelayGenerator);
            cache = new FileUrlCache(cacheDir, TimeSpan.FromDays(1), TimeSpan.FromDays(180), retry);

            var pano = Path.Combine(dataDir, "pano");
            cachePanoramas = new FileUrlCache(pano, TimeSpan.FromDays(1), TimeSpan.FromDays(180));
            var models = Path.Combine(dataDir, "models");
            cacheModels = new FileUrlCache(models, TimeSpan.FromDays(10), TimeSpan.FromDays(180));
            var chunks = Path.Combine(dataDir, "chunks");
            cacheOmniModeChunks = new FileUrlCache(chunks, TimeSpan.FromDays(10), TimeSpan.FromDays(180));
            var omniPano = Path.Combine(dataDir, "panoOmni");
            cacheOmniModePanoramas = new FileUrlCache(omniPano, TimeSpan.FromDays(10), TimeSpan.FromDays(180));
        }


        /// <summary>
        /// Omni-mode panoramas are emptied completely, while models, panoramas and chunk segments
        /// are trimmed down to the platform's file-count limit.
        /// </summary>
        public void ClearCacheByCapacity() {
            cacheOmniModePanoramas.ClearAll();
            cacheModels.DeleteByCapacity(ARModelsCachedFilesCount);
            cachePanoramas.DeleteByCapacity(ARPanoramaCachedFilesCount);
            cacheOmniModeChunks.DeleteByCapacity(AROmniModeSegmentsCachedFilesCount);
        }

        /// <summary>
        /// Empties the AR, model and panorama caches; the two omni-mode caches are not touched
        /// here.
        /// </summary>
        public void ClearCachedData() {
            cache.ClearAll();
            cacheModels.ClearAll();
            cachePanoramas.ClearAll();
        }

        public void Init() {
            cache.Load();
            cacheModels.Load();
            cachePanoramas.Load();
            cacheOmniModeChunks.Load();
            cacheOmniModePanoramas.Load();
        }

        // this method is called from model rotation thread and should be fast and thread-safe
        public string GetCustomModelFilePath(string modelUrl) {
            if (string.IsNullOrEmpty(modelUrl)) {
                return null;
            }

            string filePath;
            // Returns null when the URL has never been loaded or its download failed. The key must
            // be the URL with the platform suffix that LoadModels appends.
            lock (loadedCustomModels) {
                loadedCustomModels.TryGetValue(modelUrl, out filePath);
            }
            return filePath;
        }

        public async Task<string> GetARFileAsync(RouteInfoData route, CancellationToken token) {
            var url = route.ARFileUrl;

            if (string.IsNullOrEmpty(url)) {
                return null;
            }

            var id = route.Id.ToString();

            // We assume that AR data in HBR is unique to a Live Training Route Id.
            // Therefore cached data with this Id is always up to date.
            // We don't check its URL to detect changes, because authorization service
            // in production generates a new signature for the URL each time we call the backend
            // To update AR in live training routes, set a new ID for the route in HBR

            var file = await cache.GetRefreshedAsync(id, url, QueueId.Main, token);

            // A null result also comes back when the cache returns a path that does not exist on
            // disk.
            if (!File.Exists(file)) {
                return null;
            }

            return file;
        }

        public void TryUpdateTo_0_12_3() {
            cacheModels.TryUpdateTo_0_12_3();
            cachePanoramas.TryUpdateTo_0_12_3();
            cache.TryUpdateTo_0_12_3();
        }

        /// <summary>
        /// Runs in three steps: parse, then panoramas, then models. Cancellation is checked after
        /// each one, and each step first reports its stage with progress 0. Returns null when the
        /// file parses to null.
        /// </summary>
        public async Task<ARData> LoadARData(string path, CancellationToken token, Action<LoadARDataProgress, float> progress = null) {
            if (path == null) throw new NullReferenceException(nameof(path));
            Log.Info("Loading AR file");
            progress?.Invoke(LoadARDataProgress.LoadingARFile, 0f);

            ARData arData = null;
            // The file is parsed on the thread pool so the caller's thread is not blocked.
            await Task.Run(() => arData = ARData.LoadFromFile(path));
            token.ThrowIfCancellationRequested();

            if (arData == null) {
                return null;
            }

            Log.Info("Loading panoramas");
            progress?.Invoke(LoadARDataProgress.LoadingPanoramas, 0f);
            await LoadPanoramas(arData, token, progress);
            token.ThrowIfCancellationRequested();

            Log.Info("Loading AR models");
            progress?.Invoke(LoadARDataProgress.LoadingModels, 0f);
            await LoadModels(arData, token, progress);
            token.ThrowIfCancellationRequested();

            return arData;
        }

        /// <summary>
        /// Downloads all panoramas at the same time. A panorama whose download fails is dropped
        /// from arData.Panoramas, so the array can get shorter. The kept panoramas appear in the
        /// order their downloads finished.
        /// </summary>
        private async Task LoadPanoramas(ARData arData, CancellationToken token, Action<LoadARDataProgress, float> progress = null) {
            if (arData == null) throw new NullReferenceException(nameof(arData));

            if (arData.Panoramas == null || arData.Panoramas.Length == 0) {
                return;
            }

            var loadedPanoramas = new List<ARPanoramaData>();
            var loadedSum      = 0;

            await Task.WhenAll(
                arData.Panoramas.Select(async panorama => {
                                            var file = await GetPanoramaTextureFileAsync(panorama, token);
                                            if (!string.IsNullOrEmpty(file)) {
                                                // From here on, url holds the local file path
                                                // instead of the remote address.
                                                panorama.url = file;
                                                loadedPanoramas.Add(panorama);
                                            }
                                            else {
                                                Log.Warn($"downloading of pano {panorama.url} has failed");
                                            }

                                            // Counts failures too, so progress reaches 1 even when
                                            // downloads fail; for example, 2 of 8 done reports
                                            // 0.25.
                                            loadedSum += 1;
                                            PlatformProvider.Current.BeginOnUIThread(() => progress?.Invoke(LoadARDataProgress.LoadingPanoramas, loadedSum / (float)arData.Panoramas.Length));
                                        }));

            token.ThrowIfCancellationRequested();
            arData.Panoramas = loadedPanoramas.ToArray();
        }

        /// <summary>
        /// Fetches a file for this platform: the download URL gets a "_" plus the lower-cased
        /// platform name appended. The cache id is built from the hash of the URL without that
        /// suffix.
        /// </summary>
        public async Task<string> GetPanoramaTextureFileAsync(ARPanoramaData panoData, CancellationToken token) {
            if (string.IsNullOrEmpty(panoData.url)) {
                return null;
            }

            var platform = PlatformMethods.GetPlatform().ToLower();
            var itemUrl  = panoData.url + "_" + platform;
            var id       = $"pano{panoData.url.GetHashCode()}";

            var file = await cachePanoramas.GetRefreshedAsync(id, itemUrl, QueueId.Panoramas, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(file)) {
                return null;
            }

            return file;
        }

        /// <summary>
        /// Same scheme as GetPanoramaTextureFileAsync but stored in the omni-mode cache. The
        /// "omnipano" id prefix keeps the two entries for the same URL apart.
        /// </summary>
        public async Task<string> GetOmniModePanoramaTextureFileAsync(ARPanoramaData panoData, CancellationToken token) {
            if (string.IsNullOrEmpty(panoData.url)) {
                return null;
            }

            var platform = PlatformMethods.GetPlatform().ToLower();
            var itemUrl = panoData.url + "_" + platform;
            var id = $"omnipano{panoData.url.GetHashCode()}";

            var file = await cacheOmniModePanoramas.GetRefreshedAsync(id, itemUrl, QueueId.Panoramas, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(file)) {
                return null;
            }

            return file;
        }

        /// <summary>
        /// The URL is used as given, with no platform suffix. The download goes through the Models
        /// queue rather than the Panoramas one.
        /// </summary>
        public async Task<string> GetChunkSegmentFileAsync(string chunkUrl, CancellationToken token) {
            if (string.IsNullOrEmpty(chunkUrl)) {
                return null;
            }

            var id   = $"chunk{chunkUrl.GetHashCode()}";

            var file = await cacheOmniModeChunks.GetRefreshedAsync(id, chunkUrl, QueueId.Models, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(file)) {
                return null;
            }

            return file;
        }

        /// <summary>
        /// Collects the distinct custom model URLs, downloads them in parallel, waits by polling,
        /// then merges the results into loadedCustomModels. URLs whose download failed or never
        /// finished are removed from that map.
        /// </summary>
        private async Task LoadModels(ARData arData, CancellationToken token, Action<LoadARDataProgress, float> progress = null) {
            if (arData == null) throw new NullReferenceException(nameof(arData));

            if (arData.Objects == null || arData.Objects.Length == 0) {
                return;
            }

            var loadedSum = 0;

            var downloadResults = new Dictionary<string, string>();

            var tasks = new List<Task>();

            foreach (var arModel in arData.Objects) {
                if (string.IsNullOrEmpty(arModel.CustomUrl)) {
                    continue;
                }
                // The object's CustomUrl is overwritten with the suffixed URL. That suffixed
                // string is both the download address and the key in loadedCustomModels, and
                // chunk-segment objects get the suffix too.
                arModel.CustomUrl = arModel.CustomUrl + "_" + PlatformMethods.GetPlatform().ToLower();

                if (downloadResults.ContainsKey(arModel.CustomUrl)) {
                    continue;
                }
                // Chunk segments are not downloaded here; they go through GetChunkSegmentFileAsync
                // instead.
                if (arModel.IsChunkSegment()) {
                    continue;
                }

                // The lambda is async, so the Task finishes at its first await, not when the
                // download is done. For that reason completion is tracked through loadedSum
                // instead of by awaiting these tasks.
                var task = new Task(async () => {
                                        string file = null;
                                        try {
                                            file = await GetModelFileAsync(arModel.CustomUrl, token);
                                        }
                                        catch (Exception e) {
                                            Log.Warn($"download model {arModel.CustomUrl} was not completed: {e.Message}");
                                        }
                                        float fraction;
                                        lock (downloadResults) {
                                            downloadResults[arModel.CustomUrl] = file;
                                            loadedSum += 1;
                                            // Every key is inserted before any task starts, so
                                            // Count is the total number of distinct URLs; for
                                            // example, 3 done out of 4 gives 0.75.
                                            fraction = loadedSum / ((float) downloadResults.Count);
                                        }
                                        if (string.IsNullOrEmpty(file)) {
                                            Log.Warn($"download model {arModel.CustomUrl} has failed");
                                        }

                                        PlatformProvider.Current.BeginOnUIThread(() => progress?.Invoke(LoadARDataProgress.LoadingModels, fraction));
                                    });
                // The null placeholder marks the URL as queued so later duplicates are skipped,
                // and it makes Count include this URL.
                downloadResults[arModel.CustomUrl] = null;
                tasks.Add(task);
            }

            foreach (var task in tasks) {
                task.Start();
            }

            // Waits until every download has reported, or until 10 seconds pass without any new
            // one finishing. For example, with 5 models, 3 done and then silence for over 10
            // seconds, the loop breaks and the 2 missing URLs keep null.
            await Task.Run(() => {
                               var c       = Clock.ClockInstance;
                               var prevSum = loadedSum;
                               var start   = c.Now;
                               while (loadedSum < downloadResults.Count) {
                                   Thread.Sleep(100);
                                   if (loadedSum != prevSum) {
                                       prevSum = loadedSum;
                                       start = c.Now;
                                   }
                                   else if ((c.Now - start).TotalSeconds > LoadModelsIdleTimeoutSeconds) {
                                       break;
                                   }

                                   token.ThrowIfCancellationRequested();
                               }
                           });
            token.ThrowIfCancellationRequested();

            // Locks are always taken in this order, the results first and the shared map second.
            lock (downloadResults) {
                lock (loadedCustomModels) {
                    foreach (var key in downloadResults.Keys) {
                        var file = downloadResults[key];
                        if (string.IsNullOrEmpty(file)) {
                            loadedCustomModels.Remove(key);
                        }
                        else {
                            loadedCustomModels[key] = file;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// modelUrl already carries the platform suffix, so unlike panoramas the cache id hash
        /// includes it.
        /// </summary>
        private async Task<string> GetModelFileAsync(string modelUrl, CancellationToken token) {
            if (string.IsNullOrEmpty(modelUrl)) {
                return null;
            }

            var itemUrl = modelUrl;
            var id      = $"model{itemUrl.GetHashCode()}";

            var file = await cacheModels.GetRefreshedAsync(id, itemUrl, QueueId.Models, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(file)) {
                return null;
            }

            return file;
        }
    }
}
