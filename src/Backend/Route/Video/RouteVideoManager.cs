/*
 * Tracks route video downloads by route id. Each video's info is persisted through the DAO, and
 * each route has one in-memory record holding its downloader, cancellation source, running and
 * paused flags and last result. Init must run first: it rebuilds records from stored infos,
 * keeping complete files, turning sizeable partial files into paused downloads and dropping the
 * rest. Start and resume go through the private async download method, pause and cancel through
 * the shared cancel path, and GetVideoDownloadStatus derives the visible state from each record's
 * flags and result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Assets.Scripts.Backend.Route.Video;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;
using Sydenor.Utils;

namespace Sydenor.Backend.Route.Video
{
    [UsedImplicitly]
    public class RouteVideoManager : IDisposable
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private const string VideoExtension = ".mp4";
        private const string TempExtension = ".part";

        // video download requests are slow, so the request timeout is prolonged
        private static readonly TimeSpan VideoDownloadRequestTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Persists video infos and supplies the per-route directory from which every file path
        /// here is built.
        /// </summary>
        private readonly RouteVideoDao _dao;

        /// <summary>
        /// Notifies about the finished download (with success or any errors)
        /// </summary>
        public event Action<int> DownloadCompleted = a => { };

        /// <summary>
        /// Key = routeId
        /// </summary>
        private readonly Dictionary<int, VideoDownloadData> _videoData = new Dictionary<int, VideoDownloadData>();

        public RouteHLSVideoManager RouteHLSVideoManager { get; private set; }

        public RouteVideoManager(LargeFilesStorageManager storageManager)
        {
            _dao = new RouteVideoDao(storageManager);
            RouteHLSVideoManager = new RouteHLSVideoManager();
        }

        /// <summary>
        /// Pausing rather than cancelling keeps KeepTempFile set, so the partial file can be found
        /// by Init on the next run.
        /// </summary>
        public void Dispose()
        {
            // pause ongoing video downloads
            foreach (int routeId in _videoData.Keys)
            {
                if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(routeId);
                }
            }
            
            RouteHLSVideoManager.Dispose();
        }
        
        /// <summary>
        /// Loads route videos that were previously stored in local db by <see cref="RouteVideoDao.Save"/>.
        /// Only one video for the same routeId can be stored.         
        /// </summary>
        public void Init()
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Route videos path: " + _dao.GetVideosDir());
            }

            RouteHLSVideoManager.Init();

            IReadOnlyList<RouteVideoInfo> localVideoInfos = _dao.LoadAll();

            foreach (RouteVideoInfo videoInfo in localVideoInfos)
            {
                // Running-sport entries are removed entirely, stored info included.
                if (videoInfo.Sports == SportFlags.Running)
                {
                    DeleteVideo(videoInfo.RouteId); // no longer needed (not supported)
                    continue;
                }

                if (ContainsVideoFile(videoInfo.RouteId))
                {
                    var videoData = new VideoDownloadData
                    {
                        Info = videoInfo,
                        Result = DownloaderResult.CreateDownloaded()
                    };

                    // Added before the check because IsValidVideoFile reads the info from
                    // _videoData. A size mismatch then drops both the record and the stored info.
                    _videoData.Add(videoInfo.RouteId, videoData);
                    
                    if (!IsValidVideoFile(videoInfo.RouteId, doLog: true))
                    {
                        DeleteVideo(videoInfo.RouteId);
                    }
                }
                else if (ContainsTempVideoFile(videoInfo.RouteId))
                {
                    // Video was paused / downloaded partially / or the app was killed during the download.

                    // DL session is lost - show as paused download

                    if (GetVideoTempFileSize(videoInfo.RouteId) < 1024 * 1024)
                    {
                        // no need to keep a record
                        _dao.Delete(videoInfo.RouteId);
                    }
                    else
                    {
                        // A partial file of at least 1 MiB becomes a cancelled result with Paused
                        // set. GetVideoDownloadStatus reports this as Paused and
                        // CanResumeVideoDownload accepts it. It has no token source or downloader
                        // until it is resumed.
                        var videoData = new VideoDownloadData
                        {
                            Info = videoInfo,
                            Result = DownloaderResult.CreateCancelled(),
                            Paused = true,
                        };

                        _videoData.Add(videoInfo.RouteId, videoData);
                    }
                }
                else
                {
                    _dao.Delete(videoInfo.RouteId); // nothing downloaded or no longer needed
                }
            }
        }

        public IReadOnlyList<RouteVideoInfo> GetVideoInfos()
        {
            // The order follows dictionary enumeration and is not guaranteed.
            var videoInfos = new List<RouteVideoInfo>();

            foreach (var item in _videoData)
            {
                videoInfos.Add(item.Value.Info);
            }

            return videoInfos;
        }

        [CanBeNull]
        public RouteVideoInfo GetVideoInfo(int routeId)
        {
            if (_videoData.TryGetValue(routeId, out VideoDownloadData videoData))
            {
                return videoData.Info;
            }

            return null;
        }

        public bool DeleteVideo(int routeId)
        {
            //  can't delete running download
            VideoDownloadData data = GetVideoDownloadData(routeId);
            // Running stays true until DownloadAsync returns, so an entry that is still pausing or
            // cancelling also refuses deletion.
            if (data != null && data.Running)
            {
                return false;
            }

            // Removing an absent key is harmless, so an unknown route still reaches the DAO delete
            // and returns true.
            _videoData.Remove(routeId);
            _dao.Delete(routeId);

            return true;
        }

        /// <summary>
        /// Starts the video download.
        /// </summary>
        public bool StartVideoDownloadAsync(int routeId, RouteVideoData routeVideoData, SportFlags sports, string name)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            // Any existing record blocks a new start, including paused, failed or finished ones;
            // it must be resumed or deleted first.
            if (videoInfo != null)
            {
                return false;
            }

            videoInfo = CreateVideoInfo(routeId, routeVideoData, sports, name);
            // The info is stored before any bytes arrive, so Init can find a partial download
            // after a restart.
            _dao.Save(videoInfo);

            // The async void overload returns to this caller at its first pending await, so true
            // is returned before the transfer finishes.
            StartVideoDownloadAsync(videoInfo);

            return true;
        }

        public bool ResumeVideoDownloadAsync(int routeId)
        {
            if (!CanResumeVideoDownload(routeId))
            {
                return false;
            }

            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            // The bytes already in temp files become the start offset. A restored paused record
            // has a non-success result and is not running, so this is the summed temp file size.
            long tempBytes = GetVideoDownloadedBytes(routeId);

            StartVideoDownloadAsync(videoInfo, from: tempBytes);

            return true;
        }

        public void PauseVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, pause: true);
        }
        
        /// <summary>
        /// Pauses download for all videos downloading.
        /// </summary>
        public List<int> PauseAllVideoDownloads()
        {
            // Only downloads in Running state are paused, and their ids are returned so a caller
            // can resume the same set.
            List<int> pausedVideos = new List<int>();
            foreach (var item in _videoData.Keys)
            {
                if (GetVideoDownloadStatus(item) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(item);
                    pausedVideos.Add(item);
                }
            }
            
            Log.Info("PauseAllVideoDownloads: " + string.Join(",", pausedVideos));
            return pausedVideos;
        }
        
        public void CancelVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, pause: false);
        }

        private async void StartVideoDownloadAsync(RouteVideoInfo videoInfo, long from = 0)
        {
            string filePath = GetVideoFilePath(videoInfo.RouteId);
            FilesystemUtils.EnsureDirsForFile(filePath);

            // The old record is replaced, so a resume gets a new downloader and token source while
            // keeping the same info.
            _videoData.Remove(videoInfo.RouteId);

            // KeepTempFile starts true so an interrupted transfer leaves its partial file. Each
            // request may take up to 15 seconds, and retries use exponential delays.
            var data = new VideoDownloadData
            {
                Info = videoInfo,
                Paused = false,
                Running = true,
                Downloader = new VideoDownloaderToFile(videoInfo, filePath)
                {
                    KeepTempFile = true,
                    RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                    RequestTimeout = VideoDownloadRequestTimeout
                },
                CancellationTokenSource = new System.Threading.CancellationTokenSource()
            };

            _videoData.Add(videoInfo.RouteId, data);

            // Runs on the videos request queue. The from offset skips bytes already on disk, and
            // the token is what pause and cancel trigger.
            DownloaderResult result = await data.Downloader.DownloadAsync(QueueId.Videos, from, data.CancellationTokenSource.Token);

            // Running is cleared only after the download returns, so until then the status is
            // Running, Pausing or Cancelling.
            data.Result = result;
            data.Running = false;

            if (data.Result.IsError)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Video download {data.Info.RouteId} failed with error: {data.Result}");
                }
            }
            else if (data.Result.IsCancelled)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Video download {data.Info.RouteId} canceled/paused: {data.Result}");
                }
            }
            else if (!new FileInfo(data.Downloader.FilePath).Exists && !data.Paused)
            {
                // Reached only for a result that is neither an error nor cancelled, where the
                // final file should exist.
                Log.Error("Video download finished - downloaded video file does not exist" +
                          $" [route - {videoInfo.RouteId}, quality {videoInfo.Quality}]");
            }

            // Raised for every outcome, including error and cancel, and marshalled to the UI
            // thread.
            Caliburn.Micro.Execute.BeginOnUIThread(() => { DownloadCompleted(videoInfo.RouteId); });
        }

        private bool CanResumeVideoDownload(int routeId)
        {
            // Resume needs a Paused or Failed state and at least one temp file in the route
            // directory; a Cancelled download cannot resume.
            switch (GetVideoDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                    return ContainsTempVideoFile(routeId);
                default:
                    return false;
            }
        }

        private void CancelVideoDownload(int routeId, bool pause)
        {
            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return;
            }

            // Once the token has fired, later calls change nothing, so the first pause or cancel
            // decides whether the result reads as Paused or Cancelled. Restored records have no
            // token source, so only their Paused flag changes, and cancelling one makes it read as
            // Cancelled.
            if (data.CancellationTokenSource == null || !data.CancellationTokenSource.IsCancellationRequested)
            {
                data.Paused = pause;
                if (data.Downloader != null)
                {
                    // Pausing keeps the partial file for resume; cancelling clears KeepTempFile.
                    data.Downloader.KeepTempFile = pause;
                }
                data.CancellationTokenSource?.Cancel();
            }
        }

        public RouteVideoDownloadStatus GetVideoDownloadStatus(int routeId)
        {
            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return RouteVideoDownloadStatus.None;
            }

            if (data.Running)
            {
                // Running is only set together with a new token source, so the source is never
                // null here.
                if (data.CancellationTokenSource.IsCancellationRequested)
                {
                    if (data.Paused)
                    {
                        return RouteVideoDownloadStatus.Pausing;
                    }
                    else
                    {
                        return RouteVideoDownloadStatus.Cancelling;
                    }
                }
                else
                {
                    return RouteVideoDownloadStatus.Running;
                }
            }

            // Once the run ends the result decides. For example, a cancelled result with Paused
            // set reads as Paused, which is the case for records restored by Init.
            if (data.Result.Status == DownloaderResultStatus.Downloaded)
            {
                return RouteVideoDownloadStatus.Done;
            }

            if (data.Result.Status == DownloaderResultStatus.NotModified)
            {
                Log.Error($"{nameof(GetVideoDownloadStatus)} should never be {nameof(DownloaderResultStatus.NotModified)}");
                return RouteVideoDownloadStatus.Failed;
            }

            if (data.Result.IsCancelled)
            {
                return data.Paused ? RouteVideoDownloadStatus.Paused : RouteVideoDownloadStatus.Cancelled;
            }

            // Errors and any other result status fall through to Failed.
            return RouteVideoDownloadStatus.Failed;
        }

        public RouteVideoDownloadProgress GetVideoDownloadProgress(int routeId)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                // An unknown route yields an empty progress value.
                return new RouteVideoDownloadProgress();
            }

            return new RouteVideoDownloadProgress
            {
                DownloadedBytes = GetVideoDownloadedBytes(routeId),
                TotalBytes = videoInfo.Size
            };
        }

        public long GetFreeSpaceForVideoDownload()
        {
            long freeSpaceBytes = FilesystemUtils.GetFreeSpace(_dao.GetVideosDir(), AppConfig.KeepDriveSpaceBytes);

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Route videos path: " + _dao.GetVideosDir() +
                          "; available space: " + Units.FormatMemory(freeSpaceBytes));
            }

            // A value of -1 means the free space is unknown and is passed on unchanged.
            if (freeSpaceBytes == -1)
            {
                return -1; // not available
            }

            // other unfinished downloads have blocked some space 
            foreach (int videoRouteId in _videoData.Keys)
            {
                // Subtracts what each tracked video still needs, and a video with a success result
                // counts 0. Example: 2 GB free and a 1.5 GB video with 0.5 GB downloaded leave 1
                // GB. The total can go negative.
                long videoSize = GetVideoInfo(videoRouteId).Size - GetVideoDownloadedBytes(videoRouteId);
                freeSpaceBytes -= videoSize;
            }

            return freeSpaceBytes;
        }

        public bool ContainsVideoFile(int routeId)
        {
            return File.Exists(GetVideoFilePath(routeId));
        }

        public bool IsValidVideoFile(int routeId, bool doLog = false)
        {
            if (!ContainsVideoFile(routeId))
            {
                return false;
            }

            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                Log.Error($"Video consistency check: null videoInfo");
                return false;
            }

            FileInfo fileInfo = new FileInfo(GetVideoFilePath(routeId));

            // doLog only controls the error entry; the returned check is the same either way.
            if (doLog && videoInfo.Size != fileInfo.Length)
            {
                Log.Error($"Video consistency check: Mismatch between expected file info size and real file info size" +
                          $"[route - {videoInfo.RouteId}, quality {videoInfo.Quality}, " +
                          $"expected size - {videoInfo.Size}, real size {fileInfo.Length}]");
            }

            // Valid means the file length equals the stored size exactly.
            return videoInfo.Size == fileInfo.Length;
        }

        public string GetVideoFilePath(int routeId)
        {
            // Each route has its own DAO directory holding video.mp4 and any temp part files.
            return Path.Combine(_dao.GetVideoDir(routeId),
                $"video{VideoExtension}");
        }

        private bool ContainsTempVideoFile(int routeId)
        {
            // Directory.GetFiles throws when the directory is missing, and only
            // GetVideoTempFileSize catches that.
            return GetVideoTmpFilePath(routeId).Length != 0;
        }

        private string[] GetVideoTmpFilePath(int routeId)
        {
            // The pattern matches any name containing .part, so every such file in the directory
            // counts.
            return Directory.GetFiles(_dao.GetVideoDir(routeId),
                $"*{TempExtension}*");
        }

        private VideoDownloadData GetVideoDownloadData(int routeId)
        {
            if (_videoData.TryGetValue(routeId, out VideoDownloadData data))
            {
                return data;
            }

            return null;
        }

        private long GetVideoDownloadedBytes(int routeId)
        {
            RouteVideoInfo info = GetVideoInfo(routeId);
            if (info == null)
            {
                return 0;
            }

            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return 0;
            }

            // can be null before first response is received
            DownloaderResult result = data.Result;
            // The order matters: a success reports the full stored size, a live downloader reports
            // its own counter, and anything else reports the summed temp files on disk.
            if (result != null && result.IsSuccess)
            {
                return info.Size;
            }

            if (data.Running && data.Downloader != null)
            {
                return data.Downloader.DownloadedBytes;
            }

            return GetVideoTempFileSize(routeId);
        }

        private long GetVideoTempFileSize(int routeId)
        {
            try
            {
                return GetVideoTmpFilePath(routeId)
                    .Sum(file => new FileInfo(file).Length);
            }
            catch (Exception e)
            {
                // Any file-system error counts as 0 downloaded bytes.
                Log.Warn(e, "Cannot count sum of temp file for route id: " + routeId);
                return 0;
            }
        }

        /// <summary>
        /// A mutable per-route record shared by the download task and the public methods.
        /// Downloader and token source exist only for downloads started in this session.
        /// </summary>
        private class VideoDownloadData
        {
            public RouteVideoInfo Info;
            public DownloaderResult Result;
            public bool Paused;
            public bool Running;
            public IFileDownloader Downloader;
            public System.Threading.CancellationTokenSource CancellationTokenSource;
        }

        #region Model Conversion

        private RouteVideoInfo CreateVideoInfo(int routeId, RouteVideoData routeVideoData, SportFlags sports,
                                               string name)
        {
            // Size copied here is what validity, progress and free-space checks compare against.
            return new RouteVideoInfo
            {
                RouteId = routeId,
                Url = routeVideoData.Url,
                Name = name,
                Size = routeVideoData.Size,
                Quality = routeVideoData.Quality,
                OpticalFlow = routeVideoData.IsOFlow,
                Sports = sports,
            };
        }

        #endregion
    }
}
