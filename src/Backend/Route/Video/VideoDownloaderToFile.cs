/*
 * Wraps a large-file downloader for one route video and forwards every property to it. It adds a
 * validator that fails the download when the received byte count differs from the size in the
 * video info. DownloadAsync passes queue, offset and token straight through, logs a NotModified
 * result as an error and returns the result unchanged.
 */
using Sydenor.Backend.Http;
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Route.Video
{
    /// <summary>
    ///  Downloads a route video to a file
    /// </summary>
    public class VideoDownloaderToFile : IFileDownloader
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IFileDownloader downloader;

        public VideoDownloaderToFile(RouteVideoInfo info, string filePath)
        {
            // The URL comes from the info, and the target is the path chosen by the caller.
            downloader = new DownloaderToLargeFile(info.Url, filePath, 150000000L);

            // The lambda captures info, so the expected size is fixed at construction. A mismatch
            // logs an error and returns false, which marks the download invalid.
            downloader.Validator.AddValidationFunc(fileDownloader =>
            {
                if (fileDownloader.DownloadedBytes != info.Size)
                {
                    Log.Error("Video download finished - Mismatch between expected file info size and real file info size" +
                              $"[route {info.RouteId}, quality {info.Quality}, result {DownloadedBytes}, " +
                              $"expected size {info.Size}, real size {fileDownloader.DownloadedBytes}]");
                    return false;
                }

                return true;
            });
        }

        public Uri RequestUri => downloader.RequestUri;

        public long DownloadedBytes => downloader.DownloadedBytes;

        public DownloaderRetryPolicy RetryPolicy 
        {
            get => downloader.RetryPolicy;
            set => downloader.RetryPolicy = value;
        }

        public TimeSpan RequestTimeout
        {
            get => downloader.RequestTimeout;
            set => downloader.RequestTimeout = value;
        }
        
        public string ETag => downloader.ETag;
        
        public DateTimeOffset? LastModified => downloader.LastModified;
        
        public async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken ct)
        {
            // Because of ConfigureAwait(false), the check below may run on a pool thread; an
            // awaiting caller still resumes on its own context.
            var downloadResult = await downloader.DownloadAsync(queueId, from, ct).ConfigureAwait(false);
            
            if (downloadResult.Status == DownloaderResultStatus.NotModified)
            {
                Log.Error($"{nameof(VideoDownloaderToFile)} should never be {nameof(DownloaderResultStatus.NotModified)}");
            }

            return downloadResult;
        }

        public bool KeepTempFile
        {
            // Goes straight to the inner downloader, so toggling it during a running download
            // affects that transfer's temp file handling.
            get => downloader.KeepTempFile;
            set => downloader.KeepTempFile = value;
        }

        public string FilePath => downloader.FilePath;

        public FileDownloaderValidator Validator => downloader.Validator;
    }
}
