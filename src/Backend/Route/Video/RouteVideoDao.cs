/*
 * Stores each route's video info as JSON in storage, under a per-route key inside a shared videos
 * key, and deletes entries or resolves their directories. Load returns an entry only if its stored
 * route id matches the requested id, and it moves a mismatched entry to the storage error area.
 * LoadAll discovers routes by parsing the subkeys of the videos key as integers, and RemoveAll
 * deletes only the directories of entries that LoadAll returns.
 */
using System.Collections.Generic;
using System.IO;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoDao : BaseDao
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        public RouteVideoDao(IStorageManager storage) : base(storage) { }

        /// <summary>
        /// Returns null when nothing is stored under the key or when the stored RouteId differs
        /// from routeId.
        /// </summary>
        public RouteVideoInfo Load(int routeId)
        {
            var key = GetVideoInfoKey(routeId);
            var routeVideoInfo = storage.LoadJson<RouteVideoInfo>(key);
            if (routeVideoInfo == null) 
                return null;
            if (routeVideoInfo.RouteId != routeId)
            {
                Log.Error($"Load: wrong video RouteId: {routeVideoInfo.RouteId}, key: {key}");
                storage.MoveError(key);
                return null;
            }
                
            return routeVideoInfo;
        }

        public List<RouteVideoInfo> LoadAll()
        {
            var videosDir = GetVideosDirKey();
            var res = new List<RouteVideoInfo>();
            // Subkeys that are not integers are skipped, and so are ids whose info does not load.
            var keys = storage.GetSubKeys(videosDir, false);
            foreach (var key in keys)
            {
                if (int.TryParse(key, out var routeId))
                {
                    var info = Load(routeId);
                    if (info != null)
                    {
                        res.Add(info);
                    }
                }
            }
            return res;
        }

        public void Save(RouteVideoInfo videoInfo)
        {
            var key = GetVideoInfoKey(videoInfo.RouteId);
            storage.SaveJson(key, videoInfo);
        }

        public void Delete(int routeId)
        {
            // Deletes everything under the route's directory key, which is the prefix of the info
            // key, so the info entry is removed too.
            var key = GetVideoDirKey(routeId);
            storage.DeleteAll(key);
        }

        public string GetVideoDir(int routeId)
        {
            // Turns the storage key into an absolute path under the storage root.
            return Path.Combine(storage.Dir, GetVideoDirKey(routeId));
        }

        public override void RemoveAll()
        {
            // Directories with non-numeric names or info that does not load are left in place,
            // because only entries returned by LoadAll are deleted.
            var videos = LoadAll();
            foreach (var video in videos)
            {
                storage.DeleteAll(GetVideoDirKey(video.RouteId));
            }
        }

        private static string GetVideoDirKey(int routeId)
        {
            return StorageManager.CreateKey("videos", routeId);
        }

        public string GetVideosDir()
        {
            return Path.Combine(storage.Dir, GetVideosDirKey());
        }

        private static string GetVideosDirKey()
        {
            return StorageManager.CreateKey("videos");
        }

        private static string GetVideoInfoKey(int routeId)
        {
            return StorageManager.CreateKey("videos", routeId, "info");
        }
    }
}
